/*
 * Draws a vertical value axis made of two canvases: one holds short horizontal tick lines and the
 * other holds value labels. Values from Minimum to Maximum are mapped from the bottom to the top
 * of the height left after TopMargin and BottomMargin. Every dependency property change and every
 * size change calls DrawScale, which asks ScaleHelper for a label size and a tick list, clears
 * both canvases and rebuilds them. The template parts are looked up in OnApplyTemplate, and
 * DrawScale draws nothing until both canvases exist. A separate position label, moved by the
 * cursor events, shows a value on the same vertical mapping.
 */
namespace GraphTools
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// The ScaleVerticalRuler control renders a vertical ruler at intervals along the layout.
    /// </summary>
    public class ScaleVerticalRuler : ScaleVertical
    {
        #region Private Fields

        /// <summary>
        /// Template parts cached by OnApplyTemplate; they stay null until then, and DrawScale does
        /// nothing while either canvas is missing.
        /// </summary>
        private Grid PART_LayoutGrid;
        private Canvas PART_TickCanvas;
        private Canvas PART_LabelCanvas;
        /// <summary>
        /// Created in code rather than taken from the template, and put on or taken off the label
        /// canvas by OnCursorPositionEnableEvent.
        /// </summary>
        private Label PART_PositionLabel;

        #endregion

        #region Public Dependency Properties

        /// <summary>
        /// Gets or sets the flag to activate the logarithmic scale.
        /// If true the scale is logarithmic.
        /// If false the scale is proportional.
        /// </summary>
        public static readonly DependencyProperty IsLogarithmicProperty = DependencyProperty.Register(
            nameof(IsLogarithmic),
            typeof(bool),
            typeof(ScaleVerticalRuler),
            new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnIsLogarithmicChanged)));

        /// <summary>
        /// DrawScale uses this to choose between ScaleHelper.DoubleLogarithmicScale, which gets
        /// only Minimum and Maximum, and DoubleLinearScale, which also gets the drawable height and
        /// the label height to space its ticks. Either way, tick positions are then mapped linearly
        /// from their values.
        /// </summary>
        public bool IsLogarithmic
        {
            get { return (bool)GetValue(IsLogarithmicProperty); }
            set { SetValue(IsLogarithmicProperty, value); }
        }

        /// <summary>
        /// Every property callback here redraws the whole scale; before the template is applied the
        /// redraw returns without drawing.
        /// </summary>
        private static void OnIsLogarithmicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleVerticalRuler).DrawScale();
        }

        /// <summary>
        /// Gets or sets the size of the line tick.
        /// </summary>
        public static readonly DependencyProperty TickSizeProperty = DependencyProperty.Register(
            nameof(TickSize),
            typeof(double),
            typeof(ScaleVerticalRuler),
            new PropertyMetadata(4.0, new PropertyChangedCallback(OnTickSizeChanged)));

        /// <summary>
        /// Ticks without a label span TickSize, labelled ticks span twice that, and the tick canvas
        /// is 2 x TickSize wide: the default 4 gives 4-pixel minor ticks, 8-pixel major ticks and
        /// an 8-pixel canvas.
        /// </summary>
        [Description("tick size"), Category("Value")]
        public double TickSize
        {
            get { return (double)GetValue(TickSizeProperty); }
            set { SetValue(TickSizeProperty, value); }
        }

        private static void OnTickSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleVerticalRuler).DrawScale();
        }

        /// <summary>
        /// Gets or sets the minimum value of domain.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum),
            typeof(double),
            typeof(ScaleVerticalRuler),
            new FrameworkPropertyMetadata(new PropertyChangedCallback(OnMinimumChanged)));

        /// <summary>
        /// Minimum maps to the bottom of the drawable band and Maximum to its top. A tick whose
        /// position works out to NaN is skipped, as happens with 0/0 when Minimum equals Maximum
        /// and the tick sits at Minimum.
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleVerticalRuler).DrawScale();
        }


        /// <summary>
        /// Gets or sets the maximum value of domain.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
           nameof(Maximum),
           typeof(double),
           typeof(ScaleVerticalRuler),
           new FrameworkPropertyMetadata(new PropertyChangedCallback(OnMaximumChanged)));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleVerticalRuler).DrawScale();
        }

        /// <summary>
        /// Gets or sets the top margin outside the ScaleVerticalRuler.
        /// </summary>
        public static readonly DependencyProperty TopMarginProperty = DependencyProperty.Register(
            nameof(TopMargin),
            typeof(double),
            typeof(ScaleVerticalRuler),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnTopMarginChanged)));

        /// <summary>
        /// The drawable band runs from TopMargin down to ActualHeight - BottomMargin: with
        /// ActualHeight 200 and both margins 10, values fill y = 10 to y = 190, a height of 180.
        /// </summary>
        [Description("top margin outside the ScaleVerticalRuler"), Category("Value")]
        public double TopMargin
        {
            get { return (double)GetValue(TopMarginProperty); }
            set { SetValue(TopMarginProperty, value); }
        }

        private static void OnTopMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleVerticalRuler).DrawScale();
        }

        /// <summary>
        /// Gets or sets the bottom margin outside the ScaleVerticalRuler.
        /// </summary>
        public static readonly DependencyProperty BottomMarginProperty = DependencyProperty.Register(
            nameof(BottomMargin),
            typeof(double),
            typeof(ScaleVerticalRuler),
            new PropertyMetadata(0.0, new PropertyChangedCallback(OnBottomMarginChanged)));

        [Description("bottom margin outside the ScaleVerticalRuler"), Category("Value")]
        public double BottomMargin
        {
            get { return (double)GetValue(BottomMarginProperty); }
            set { SetValue(BottomMarginProperty, value); }
        }

        private static void OnBottomMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleVerticalRuler).DrawScale();
        }

        /// <summary>
        /// Gets or sets the Labels margin from graph.
        /// </summary>
        public static readonly DependencyProperty ScaleMarginProperty = DependencyProperty.Register(
            nameof(ScaleMargin),
            typeof(double),
            typeof(ScaleVerticalRuler),
            new PropertyMetadata(8.0, new PropertyChangedCallback(OnScaleMarginChanged)));

        /// <summary>
        /// Added to the label canvas width and split in half on each side of every label: the
        /// default 8 makes the canvas 8 wider than a label and insets labels by 4.
        /// </summary>
        [Description("labels margin from graph"), Category("Value")]
        public double ScaleMargin
        {
            get { return (double)GetValue(ScaleMarginProperty); }
            set { SetValue(ScaleMarginProperty, value); }
        }

        private static void OnScaleMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ScaleVerticalRuler).DrawScale();
        }

        #endregion

        #region Static Constructor

        /// <summary>
        /// Makes implicit style lookup use this type as its key instead of the base class's.
        /// </summary>
        static ScaleVerticalRuler()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScaleVerticalRuler), new FrameworkPropertyMetadata(typeof(ScaleVerticalRuler)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleVerticalRuler"/> class.
        /// </summary>
        public ScaleVerticalRuler() : base()
        {
            // Merges a resource dictionary loaded from the assembly that holds this class, then
            // applies a style from it by key, before any template is applied.
            ResourceDictionary resourceDictionary = new ResourceDictionary()
            {
                Source = new Uri("/" + Assembly.GetExecutingAssembly().GetName()?.ToString() + ";component/Graph/Scale.xaml", UriKind.Relative)
            };
            Resources.MergedDictionaries.Add(resourceDictionary);
            Style = (Style)Resources["ScaleVerticalRulerLeftStyle"];
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Hooks resizing to a redraw, caches the template parts and builds the cursor position
        /// label in the control's current font.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            SizeChanged += new SizeChangedEventHandler(OnSizeChanged);

            // Get Template Parts
            PART_LayoutGrid = Template.FindName("PART_LayoutGrid", this) as Grid;
            PART_TickCanvas = Template.FindName("PART_TickCanvas", this) as Canvas;
            PART_LabelCanvas = Template.FindName("PART_LabelCanvas", this) as Canvas;

            // The position label is sized to fit the sample text "-00.0" in the current font, and
            // FindResource throws if either brush key cannot be found.
            Size size = ScaleHelper.GetLabelSize("-00.0", FontFamily, FontStyle, FontSize);
            PART_PositionLabel = new Label()
            {
                Name = nameof(PART_PositionLabel),
                Width = size.Width,
                Height = size.Height,
                Content = String.Empty,
                Padding = Padding,
                Foreground = (Brush)FindResource("Qualenia.White.Foreground"),
                Background = (Brush)FindResource("Qualenia.Main.Background"),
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
        /// point.Y is read as a fraction from Minimum (0) to Maximum (1), then mapped top-down like
        /// the ticks. With Minimum 0, Maximum 100, point.Y 0.25, ActualHeight 200 and margins 10,
        /// yValue is 25, normYValue is 0.75 and yCoord is 10 + 180 x 0.75 = 145, so the label reads
        /// "25.0" centred at 145.
        /// </summary>
        private void UpdateCursorPosition(Point point)
        {
            double yValue = Minimum + point.Y * (Maximum - Minimum);
            double normYValue = 1.0 - (yValue - Minimum) / (Maximum - Minimum);
            double yCoord = TopMargin + (ActualHeight - TopMargin - BottomMargin) * normYValue;

            // Invariant culture keeps the decimal point as '.' whatever the user's locale.
            PART_PositionLabel.Content = (yValue).ToString("0.0", CultureInfo.InvariantCulture);
            Canvas.SetTop(PART_PositionLabel, yCoord - PART_PositionLabel.Height / 2.0);
            Canvas.SetLeft(PART_PositionLabel, 0.0);
            Canvas.SetRight(PART_PositionLabel, 0.0);
        }

        /// <summary>
        /// Enabling adds the label only when it has no parent, because adding an element that
        /// already has a parent throws, and then positions it. Disabling takes it off the label
        /// canvas.
        /// </summary>
        public override void OnCursorPositionEnableEvent(object sender, bool enable, Point point)
        {
            if (enable)
            {
                if (PART_PositionLabel.Parent == null)
                {
                    PART_LabelCanvas.Children.Add(PART_PositionLabel);
                }
                UpdateCursorPosition(point);
            }
            else
            {
                PART_LabelCanvas.Children.Remove(PART_PositionLabel);
            }
        }

        /// <summary>
        /// Moves and relabels the position label without changing whether it is on the canvas.
        /// </summary>
        public override void OnCursorPositionEvent(object sender, Point point)
        {
            UpdateCursorPosition(point);
        }

        #endregion

        #region Protected Methods
        protected override void DrawScale()
        {
            if (PART_TickCanvas != null && PART_LabelCanvas != null)
            {
                // The position label takes the label canvas width from the previous draw, since
                // the canvas is resized only at the end of this method.
                PART_PositionLabel.Width = PART_LabelCanvas.Width;

                // Expected Label Size
                Size expectedLabelSize = ScaleHelper.ExpectedLabelSize(Minimum, Maximum, ActualHeight - (TopMargin + BottomMargin), FontFamily, FontStyle, FontSize);

                // Compute Scale
                List<DoubleTick> scale = IsLogarithmic ? ScaleHelper.DoubleLogarithmicScale(Minimum, Maximum) : ScaleHelper.DoubleLinearScale(Minimum, Maximum, ActualHeight - (TopMargin + BottomMargin), expectedLabelSize.Height);

                // Clear Tick on Canvas
                PART_TickCanvas.Children.Clear();
                // Clearing also takes PART_PositionLabel off the canvas; its parent then becomes
                // null, so the next enabling cursor event adds it back.
                PART_LabelCanvas.Children.Clear();

                // With a null scale nothing is drawn, but both canvas widths are still updated
                // below.
                if (scale != null)
                {
                    // Draw Ticks
                    for (int i = 0; i < scale.Count; i++)
                    {
                        // normXCoord is 0 at Maximum and 1 at Minimum, so larger values sit
                        // higher: with Minimum 0, Maximum 100 and a tick at 25 it is 0.75, and in
                        // a 180-high band starting at 10 the tick lands at y = 145.
                        double normXCoord = 1.0 - (scale[i].TickValue - Minimum) / (Maximum - Minimum);
                        double xCoord = TopMargin + (ActualHeight - TopMargin - BottomMargin) * normXCoord;

                        if (!double.IsNaN(xCoord))
                        {
                            // Tick
                            Line tick = new Line() { Y1 = xCoord, Y2 = xCoord, Fill = Foreground, Stroke = Foreground, StrokeThickness = 1.0 };
                            // When docked right, ticks start at the canvas's left edge; otherwise
                            // they end at its right edge, at 2 x TickSize. With TickSize 4, a
                            // left-docked minor tick runs from x = 4 to 8 and a labelled one from
                            // 0 to 8.
                            if (DockRight)
                            {
                                tick.X1 = 0.0;
                                tick.X2 = String.IsNullOrEmpty(scale[i].TickLabel) ? TickSize : TickSize * 2.0;
                            }
                            else
                            {
                                tick.X1 = String.IsNullOrEmpty(scale[i].TickLabel) ? TickSize : 0.0;
                                tick.X2 = TickSize * 2.0;
                            }
                            PART_TickCanvas.Children.Add(tick);

                            // Label
                            if (!String.IsNullOrEmpty(scale[i].TickLabel))
                            {
                                // Every label gets the same expected size, and its text is aligned
                                // toward the ticks: left when docked right, right otherwise.
                                Label label = new Label()
                                {
                                    Content = scale[i].TickLabel,
                                    Width = expectedLabelSize.Width,
                                    Height = expectedLabelSize.Height,
                                    Padding = Padding,
                                    Foreground = Foreground,
                                    FontFamily = FontFamily,
                                    FontStyle = FontStyle,
                                    FontSize = FontSize,
                                    HorizontalContentAlignment = DockRight ? HorizontalAlignment.Left : HorizontalAlignment.Right,
                                    VerticalContentAlignment = VerticalAlignment.Center
                                };

                                // Subtracting half the label height centres the text on the tick
                                // line.
                                Canvas.SetTop(label, xCoord - label.Height / 2.0);
                                Canvas.SetLeft(label, ScaleMargin / 2.0);
                                Canvas.SetRight(label, ScaleMargin / 2.0);

                                PART_LabelCanvas.Children.Add(label);
                            }
                        }
                    }
                }

                // The widths are set after drawing so both canvases match the new tick size and
                // label size; the label canvas width also feeds the position label at the next
                // draw.
                PART_TickCanvas.Width = TickSize * 2.0;
                PART_LabelCanvas.Width = expectedLabelSize.Width + ScaleMargin;
            }
        }
        #endregion
    }
}
