/*
 * Draws horizontal axis scales for WPF graphs as templated controls that rebuild their visual
 * children when a relevant property or their size changes. The abstract base adds DockTop, which
 * for the ruler swaps between top and bottom styles from Scale.xaml before redrawing.
 * ScaleHorizontalFeelBands places fixed, named frequency bands as text blocks on a logarithmic
 * axis between MainWindow's frequency limits. ScaleHorizontalRuler gets linear or logarithmic
 * ticks from ScaleHelper, draws them as lines and labels on two canvases, and shows a movable
 * cursor readout. Both find their template parts in OnApplyTemplate and draw nothing before then.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GraphTools
{
    #region ScaleHorizontal
    public abstract class ScaleHorizontal : Control
    {
        /// <summary>
        /// The ruler reads point.X as a fraction of the axis from 0 to 1; the feel-bands scale
        /// ignores both hooks.
        /// </summary>
        public abstract void OnCursorPositionEvent(object sender, Point point);
        public abstract void OnCursorPositionEnableEvent(object sender, bool enable, Point point);
        protected abstract void DrawScale();

        #region Dock Properties

        public bool DockTop
        {
            get { return (bool)GetValue(DockTopProperty); }
            set { SetValue(DockTopProperty, value); }
        }

        public static readonly DependencyProperty DockTopProperty =
            DependencyProperty.Register("DockTop",
                typeof(bool), typeof(ScaleHorizontalRuler),
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnDockTopChanged)));

        /// <summary>
        /// Only rulers swap styles, and any other subclass just redraws. The style keys are looked
        /// up in the instance's own resources, which the subclass constructors fill by merging
        /// Scale.xaml.
        /// </summary>
        private static void OnDockTopChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScaleHorizontal scale = (d as ScaleHorizontal);

            if (scale is ScaleHorizontalRuler && (bool)e.NewValue == true)
                scale.Style = (Style)scale.Resources["ScaleHorizontalRulerTopStyle"];
            else if (scale is ScaleHorizontalRuler)
                scale.Style = (Style)scale.Resources["ScaleHorizontalRulerBottomStyle"];

            scale.DrawScale();
        }

        #endregion
    }
    #endregion

    #region ScaleHorizontalFeelBands

    public class ScaleHorizontalFeelBands : ScaleHorizontal
    {
        /// <summary>
        /// Grid from the template that receives one TextBlock per band; it is null until
        /// OnApplyTemplate, and DrawScale does nothing while it is null.
        /// </summary>
        private Grid PART_LabelsBandsContent;

        static ScaleHorizontalFeelBands()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScaleHorizontalFeelBands), 
                new FrameworkPropertyMetadata(typeof(ScaleHorizontalFeelBands)));
        }

        public ScaleHorizontalFeelBands() : base()
        {
            // Merges Scale.xaml from this assembly into the control's own resources, so the style
            // lookup below and the DockTop style keys resolve locally.
            ResourceDictionary rd = new ResourceDictionary();

            rd.Source = new System.Uri("/" + System.Reflection.Assembly.GetExecutingAssembly().GetName() + ";component/Graph/Scale.xaml", UriKind.Relative);
            Resources.MergedDictionaries.Add(rd);

            Style = (Style)Resources["ScaleHorizontalFeelBandsStyle"];
        }


        /// <summary>
        /// When false, DrawScale skips all work, so any bands already drawn are neither cleared nor
        /// updated.
        /// </summary>
        public bool DrawLabel { get; set; } = true;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_LabelsBandsContent = Template.FindName("PART_LabelsBandsContent", this) as Grid;

            // Band positions depend on the grid's ActualWidth, so every resize redraws them.
            this.SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawScale();
        }

        public override void OnCursorPositionEnableEvent(object sender, bool enable, Point point)
        {
        }

        public override void OnCursorPositionEvent(object sender, Point point)
        {
        }

        protected override void DrawScale()
        {
            if (PART_LabelsBandsContent != null && DrawLabel)
            {
                // Clearing first keeps a redraw from stacking a second copy of each band.
                PART_LabelsBandsContent.Children.Clear();
                // Each call passes a band's lower and upper frequency, its text, the axis limits
                // from MainWindow and a top offset. The offsets 10, 30, 50 and 70 place
                // overlapping bands on separate rows.
                AddLabelBand(27, 41, "Rumble", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 10);
                AddLabelBand(20, 36, "Chest/Thump", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 30);
                AddLabelBand(49, 65, "AC/Ground", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 50);
                AddLabelBand(65, 93, "Bottom", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 30);
                AddLabelBand(98, 175, "Boom/Punch", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 70);
                AddLabelBand(130, 247, "Warmth", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 30);
                AddLabelBand(247, 494, "Fullness/Mud", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 50);
                AddLabelBand(466, 932, "Honk", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 30);
                AddLabelBand(830, 1661, "Whack", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 10);
                AddLabelBand(1046, 2093, "Tinny", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 50);
                AddLabelBand(1975, 3729, "Crunch", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 50);
                AddLabelBand(3520, 5588, "Edge", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 30);
                AddLabelBand(4186, 9397, "Sibilance", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 10);
                AddLabelBand(5588, 9956, "Definition", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 50);
                AddLabelBand(8372, 12544, "Pierce", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 30);
                AddLabelBand(2000, 20000, "Treble", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 70);
                AddLabelBand(14080, 20000, "Air", bitComposer.MainWindow.MIN_FREQUENCY, bitComposer.MainWindow.MAX_FREQUENCY, 10);
            }
        }

        /// <summary>
        /// Maps both band edges onto the grid width on a log scale, (log f − log min) / (log max −
        /// log min) × width. With limits 20 and 20000 on a 600 px grid, a frequency of 200 lands at
        /// 200 px. The TextBlock is already in the grid when returned, and DrawScale does not use
        /// the return value.
        /// </summary>
        UIElement AddLabelBand(double inf_frequency, double sup_frequency, string tag, double min_frequency, double max_frequency, double topMargin)
        {
            double inf = Math.Log10(inf_frequency) / (Math.Log10(max_frequency) - Math.Log10(min_frequency)) * PART_LabelsBandsContent.ActualWidth -
                Math.Log10(min_frequency) * PART_LabelsBandsContent.ActualWidth / (Math.Log10(max_frequency) - Math.Log10(min_frequency));
            double sup = Math.Log10(sup_frequency) / (Math.Log10(max_frequency) - Math.Log10(min_frequency)) * PART_LabelsBandsContent.ActualWidth -
                Math.Log10(min_frequency) * PART_LabelsBandsContent.ActualWidth / (Math.Log10(max_frequency) - Math.Log10(min_frequency));

            TextBlock tb = new TextBlock() {
                Foreground = Brushes.White,
                FontSize = 15,
                Background = Brushes.Transparent,
                Text = tag,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            // Measured before layout, so its desired width can be compared with the band's width
            // below.
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            PART_LabelsBandsContent.Children.Add(tb);

            // A band narrower than its text is widened equally on both sides and then shifted back
            // inside the grid. A 40 px band with 60 px of text grows 10 px each way; if that moves
            // the left edge below 0, the band becomes 0..60.
            if ((sup - inf) < tb.DesiredSize.Width)
            {
                double margin = (tb.DesiredSize.Width - (sup - inf)) / 2;
                inf = inf - margin;
                sup = sup + margin;

                if (inf < 0)
                {
                    sup = tb.DesiredSize.Width;
                    inf = 0;
                }
                if (sup > PART_LabelsBandsContent.ActualWidth)
                {
                    inf = PART_LabelsBandsContent.ActualWidth - tb.DesiredSize.Width;
                    sup = PART_LabelsBandsContent.ActualWidth ;
                }
            }

            // Left and right margins confine the centered text to the band, and the bottom margin
            // takes the rest of the grid height so the block keeps its measured height at the top
            // offset.
            tb.Margin = new Thickness
            {
                Left = inf,
                Right = PART_LabelsBandsContent.ActualWidth - sup,
                Top = topMargin,
                Bottom = PART_LabelsBandsContent.ActualHeight - (topMargin + tb.DesiredSize.Height)
            };

            return tb;
        }
    }
    #endregion

    #region ScaleHorizontalRuler

    public class ScaleHorizontalRuler : ScaleHorizontal
    {
        #region Dependency Properties

        #region IsLogarithmic

        public static readonly DependencyProperty IsLogarithmicProperty =
            DependencyProperty.Register("IsLogarithmic",
                typeof(bool), typeof(ScaleHorizontalRuler),
                new FrameworkPropertyMetadata(false, OnIsLogarithmicChanged));

        public bool IsLogarithmic
        {
            get { return (bool)GetValue(IsLogarithmicProperty); }
            set { SetValue(IsLogarithmicProperty, value); }
        }

        private static void OnIsLogarithmicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleHorizontalRuler).DrawScale();
        }
        #endregion 

        #region TickSize

        /// <summary>
        /// Length of a minor tick: labeled ticks are twice as long, and the tick canvas is made 2 ×
        /// TickSize tall.
        /// </summary>
        public static readonly DependencyProperty TickSizeProperty =
            DependencyProperty.Register("TickSize", typeof(double), typeof(ScaleHorizontalRuler), new PropertyMetadata((double)4, OnTickSizeChanged));

        [System.ComponentModel.DescriptionAttribute("tick size")]
        [System.ComponentModel.CategoryAttribute("Value")]
        public double TickSize
        {
            get { return (double)GetValue(TickSizeProperty); }
            set { SetValue(TickSizeProperty, value); }
        }

        private static void OnTickSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleHorizontalRuler).DrawScale();
        }

        #endregion 

        #region Minimum

        /// <summary>
        /// No default is given, so Minimum and Maximum start at 0. On a logarithmic scale, a
        /// Minimum of 0 or below yields no ticks.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum",
                typeof(double), typeof(ScaleHorizontalRuler),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnMinimumChanged)));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleHorizontalRuler).DrawScale();
        }
        #endregion

        #region Maximum

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum",
                typeof(double), typeof(ScaleHorizontalRuler),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnMaximumChanged)));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleHorizontalRuler).DrawScale();
        }
        #endregion

        #region LeftMargin

        /// <summary>
        /// Both margins are left out of the drawn span: positions start at LeftMargin, and the span
        /// is ActualWidth − LeftMargin − RightMargin wide.
        /// </summary>
        public static readonly DependencyProperty LeftMarginProperty =
            DependencyProperty.Register("LeftMargin", typeof(double), typeof(ScaleHorizontalRuler), new PropertyMetadata((double)0, OnLeftMarginChanged));

        [System.ComponentModel.DescriptionAttribute("left margin outside the ScaleHorizontalRuler")]
        [System.ComponentModel.CategoryAttribute("Value")]
        public double LeftMargin
        {
            get { return (double)GetValue(LeftMarginProperty); }
            set { SetValue(LeftMarginProperty, value); }
        }

        private static void OnLeftMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleHorizontalRuler).DrawScale();
        }

        #endregion 

        #region RightMargin

        public static readonly DependencyProperty RightMarginProperty =
            DependencyProperty.Register("RightMargin", typeof(double), typeof(ScaleHorizontalRuler), new PropertyMetadata((double)0, OnRightMarginChanged));

        [System.ComponentModel.DescriptionAttribute("right margin outside the ScaleHorizontalRuler")]
        [System.ComponentModel.CategoryAttribute("Value")]
        public double RightMargin
        {
            get { return (double)GetValue(RightMarginProperty); }
            set { SetValue(RightMarginProperty, value); }
        }

        private static void OnRightMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleHorizontalRuler).DrawScale();
        }

        #endregion

        #region ScaleMargin

        /// <summary>
        /// Added to the label canvas height, with half placed above and half below each label.
        /// </summary>
        public static readonly DependencyProperty ScaleMarginProperty =
            DependencyProperty.Register("ScaleMargin", typeof(double), typeof(ScaleHorizontalRuler), new PropertyMetadata((double)8, OnScaleMarginChanged));

        [System.ComponentModel.DescriptionAttribute("labels margin from graph")]
        [System.ComponentModel.CategoryAttribute("Value")]
        public double ScaleMargin
        {
            get { return (double)GetValue(ScaleMarginProperty); }
            set { SetValue(ScaleMarginProperty, value); }
        }

        private static void OnScaleMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleHorizontalRuler).DrawScale();
        }

        #endregion

        #endregion	

        /// <summary>
        /// Template parts, null until OnApplyTemplate; DrawScale checks the two canvases and draws
        /// nothing without them.
        /// </summary>
        private Grid PART_LayoutGrid;
        private Canvas PART_TickCanvas;
        private Canvas PART_LabelCanvas;

        /// <summary>
        /// Cursor readout built in code rather than taken from the template; it sits in the label
        /// canvas only while the cursor is enabled.
        /// </summary>
        private Label PART_PositionLabel;

        static ScaleHorizontalRuler()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (ScaleHorizontalRuler), 
                new FrameworkPropertyMetadata(typeof (ScaleHorizontalRuler)));
        }

        public ScaleHorizontalRuler()
            : base()
        {
            ResourceDictionary rd = new ResourceDictionary();

            rd.Source = new System.Uri("/" + System.Reflection.Assembly.GetExecutingAssembly().GetName() + ";component/Graph/Scale.xaml", UriKind.Relative);
            Resources.MergedDictionaries.Add(rd);

            // New rulers start with the bottom style, matching DockTop's default of false.
            this.Style = (Style)Resources["ScaleHorizontalRulerBottomStyle"];
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.SizeChanged += OnSizeChanged;

            PART_LayoutGrid = Template.FindName("PART_LayoutGrid", this) as Grid;
            PART_TickCanvas = Template.FindName("PART_TickCanvas", this) as Canvas;
            PART_LabelCanvas = Template.FindName("PART_LabelCanvas", this) as Canvas;

            // The readout is sized once, to five zeros measured without padding, so later font
            // changes do not resize it.
            Size labelSize = ScaleHelper.GetLabelSize("00000", FontFamily, FontStyle, FontSize);
            PART_PositionLabel = new Label()
            {
                Name = "PART_PositionLabel",
                Width = labelSize.Width,
                Height = labelSize.Height,
                Content = string.Empty,
                Padding = Padding,
                Foreground = (Brush)this.FindResource("Qualenia.White.Foreground"),
                Background = (Brush)this.FindResource("Qualenia.Main.Background"),
                FontFamily = FontFamily,
                FontStyle = FontStyle,
                FontSize = FontSize,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalContentAlignment = VerticalAlignment.Center
            };
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawScale();
        }

        /// <summary>
        /// Maps point.X to an axis value, linearly or in log10 space when IsLogarithmic, and prints
        /// the value or its power of ten. Converting back to positionRatio gives point.X again, so
        /// the readout sits at that fraction of the drawable span. With Minimum 20, Maximum 20000
        /// and point.X 0.5 on a log scale, currentScale is about 2.801 and the label shows "632".
        /// </summary>
        private void UpdateCursorPosition(Point point)
        {
            double minimum = IsLogarithmic ? Math.Log10(Minimum) : Minimum;
            double maximum = IsLogarithmic ? Math.Log10(Maximum) : Maximum;
            double currentScale = minimum + point.X * (maximum - minimum);

            double positionRatio = (IsLogarithmic) ?
                                            (currentScale - Math.Log10(Minimum)) / Math.Log10(Maximum / Minimum) :
                                            (currentScale - Minimum) / (Maximum - Minimum);
            double position = LeftMargin + (ActualWidth - LeftMargin - RightMargin) * positionRatio;

            PART_PositionLabel.Content = ((IsLogarithmic) ? 
                Math.Pow(10, currentScale).ToString("0", System.Globalization.CultureInfo.InvariantCulture) : 
                currentScale.ToString("0", System.Globalization.CultureInfo.InvariantCulture));
            // Centers the readout on the position and fits it vertically inside the ScaleMargin
            // padding, the same way as the tick labels.
            Canvas.SetLeft(PART_PositionLabel, position - PART_PositionLabel.Width / 2);
            Canvas.SetTop(PART_PositionLabel, ScaleMargin / 2);
            Canvas.SetBottom(PART_PositionLabel, ScaleMargin / 2);
        }

        public override void OnCursorPositionEnableEvent(object sender, bool enable, Point point)
        {
            if (enable)
            {
                // DrawScale clears the label canvas, which detaches the readout, and a WPF element
                // cannot be added while it still has a parent, so it is re-added only when
                // detached.
                if (PART_PositionLabel.Parent == null)
                    PART_LabelCanvas.Children.Add(PART_PositionLabel);

                UpdateCursorPosition(point);
            }
            else
                PART_LabelCanvas.Children.Remove(PART_PositionLabel);
        }

        /// <summary>
        /// Updates the readout even while it is hidden, so its content is current when it is next
        /// enabled.
        /// </summary>
        public override void OnCursorPositionEvent(object sender, Point point)
        {
            UpdateCursorPosition(point);
        }

        protected override void DrawScale()
        {
            if ((PART_TickCanvas != null) && (PART_LabelCanvas != null))
            {
                // The label size is estimated from the range before any ticks exist. The linear
                // scale uses its width to cap the label count, and every label below gets this
                // same size.
                Size labelSize = ScaleHelper.ExpectedLabelSize(Minimum, Maximum, ActualWidth - (LeftMargin + RightMargin), FontFamily, FontStyle, FontSize);
                List<DoubleTick> ticksList = (IsLogarithmic) ? 
                    ScaleHelper.DoubleLogarithmicScale(Minimum, Maximum) : 
                    ScaleHelper.DoubleLinearScale(Minimum, Maximum, ActualWidth - (LeftMargin + RightMargin), labelSize.Width);

                // Rebuilds from scratch; clearing the label canvas also removes the cursor readout
                // until the next enable event.
                PART_TickCanvas.Children.Clear();
                PART_LabelCanvas.Children.Clear();

                if (ticksList != null)
                {
                    for (int i = 0; i < ticksList.Count; i++)
                    {
                        // Same mapping as the cursor: the fraction of the range, in log10 space
                        // when logarithmic, times the drawable width, plus LeftMargin. On a linear
                        // 0..100 ruler 500 px wide with no margins, a tick at 25 lands at 125 px.
                        double positionRatio = (IsLogarithmic) ?
                                                        (Math.Log10(ticksList[i].TickValue) - Math.Log10(Minimum)) / Math.Log10(Maximum / Minimum) :
                                                        (ticksList[i].TickValue - Minimum) / (Maximum - Minimum);
                        double position = LeftMargin + (ActualWidth - LeftMargin - RightMargin) * positionRatio;

                        Line line = new Line()
                        {
                            X1 = position,
                            X2 = position,
                            Fill = Foreground,
                            Stroke = Foreground,
                            StrokeThickness = 1
                        };
                        
                        // Labeled ticks span the full 2 × TickSize and minor ticks half of it.
                        // Docked on top, they rise from the canvas's bottom edge; otherwise they
                        // hang from its top edge.
                        if (DockTop)
                        {
                            line.Y1 = string.IsNullOrEmpty(ticksList[i].TickLabel) ? TickSize : 0;
                            line.Y2 = TickSize * 2;
                        }
                        else
                        {
                            line.Y1 = 0;
                            line.Y2 = string.IsNullOrEmpty(ticksList[i].TickLabel) ? TickSize : TickSize * 2;
                        }

                        PART_TickCanvas.Children.Add(line);

                        if (!string.IsNullOrEmpty(ticksList[i].TickLabel))
                        {
                            // Each label takes the estimated size, is centered on its tick, and
                            // aligns its text toward the ticks: at the bottom when docked on top,
                            // at the top otherwise.
                            Label label = new Label()
                            {
                                Content = ticksList[i].TickLabel,
                                Width = labelSize.Width,
                                Height = labelSize.Height,
                                Padding = Padding,
                                Foreground = Foreground,
                                FontFamily = FontFamily,
                                FontStyle = FontStyle,
                                FontSize = FontSize,
                                HorizontalContentAlignment = HorizontalAlignment.Center,
                                VerticalContentAlignment = DockTop ? VerticalAlignment.Bottom : VerticalAlignment.Top
                            };
                            Canvas.SetLeft(label, position - label.Width / 2);
                            Canvas.SetTop(label, ScaleMargin / 2);
                            Canvas.SetBottom(label, ScaleMargin / 2);

                            PART_LabelCanvas.Children.Add(label);
                        }
                    }
                }

                // Heights are set after drawing so layout reserves room for the longest tick, and
                // for a label plus ScaleMargin.
                PART_TickCanvas.Height = TickSize * 2;
                PART_LabelCanvas.Height = labelSize.Height + ScaleMargin;
            }
        }
    }
    #endregion
}
