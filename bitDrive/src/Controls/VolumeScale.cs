/*
 * Draws a dB scale for a volume range given as the byte values Minimum and Maximum, along the
 * control's width or height. Every property change or size change calls DrawVolumeScale, which
 * picks the variant with or without tick marks. Both variants build the same marker list: Maximum,
 * then the fixed stops strictly between the two bytes, then Minimum. They then clear
 * PART_LayoutGrid and refill it with canvases of absolutely placed labels. Positions are linear in
 * dB from Maximum at the top or left margin to Minimum at the far margin, and a label too close to
 * the one kept before it is dropped. Nothing is drawn until the template supplies PART_LayoutGrid,
 * and OnApplyTemplate does not draw, so the first drawing comes from a size change.
 */
using DataModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace Controls
{
    /// <summary>
    /// Every redraw replaces all rows, columns and children of this grid.
    /// </summary>
    [TemplatePart(Name = "PART_LayoutGrid", Type = typeof(Grid))]
    public class VolumeScale : Control
    {

        /// <summary>
        /// Defaults to Vertical; any value other than Horizontal is drawn as vertical.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(VolumeScale), new FrameworkPropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OnOrientationChanged)));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VolumeScale).DrawVolumeScale();
        }


        /// <summary>
        /// When true, labels go in one canvas and short tick lines in a second canvas. When false,
        /// labels sit in a single bordered canvas with no ticks.
        /// </summary>
        public static readonly DependencyProperty ShowTicksProperty =
            DependencyProperty.Register("ShowTicks", typeof(bool), typeof(VolumeScale), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnShowTicksChanged)));

        public bool ShowTicks
        {
            get { return (bool)GetValue(ShowTicksProperty); }
            set { SetValue(ShowTicksProperty, value); }
        }

        private static void OnShowTicksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VolumeScale).DrawVolumeScale();
        }


        /// <summary>
        /// Subtracted, together with BottomRightMargin, from ActualWidth or ActualHeight to get the
        /// drawing length. Maximum is placed at this offset.
        /// </summary>
        public static readonly DependencyProperty TopLeftMarginProperty =
            DependencyProperty.Register("TopLeftMargin", typeof(double), typeof(VolumeScale), new PropertyMetadata(0.0, OnTopLeftMarginChanged));

        private static void OnTopLeftMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VolumeScale).DrawVolumeScale();
        }

        [Description("top / left margin outside the scale")]
        [Category("Value")]
        public double TopLeftMargin
        {
            get { return (double)GetValue(TopLeftMarginProperty); }
            set { SetValue(TopLeftMarginProperty, value); }
        }


        /// <summary>
        /// Minimum is placed this far before the far end of the control.
        /// </summary>
        public static readonly DependencyProperty BottomRightMarginProperty =
            DependencyProperty.Register("BottomRightMargin", typeof(double), typeof(VolumeScale), new PropertyMetadata(0.0, OnBottomRightMarginChanged));

        private static void OnBottomRightMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VolumeScale).DrawVolumeScale();
        }

        [Description("bottom / right margin outside the scale")]
        [Category("Value")]
        public double BottomRightMargin
        {
            get { return (double)GetValue(BottomRightMarginProperty); }
            set { SetValue(BottomRightMarginProperty, value); }
        }


        /// <summary>
        /// Minimum and Maximum are raw bytes converted to dB by VolumeHelper. Nothing is drawn
        /// unless Minimum converts to fewer dB than Maximum, and that check also keeps the position
        /// formula from dividing by zero.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(byte), typeof(VolumeScale), new FrameworkPropertyMetadata(OnMinimumChanged));

        public byte Minimum
        {
            get { return (byte)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VolumeScale).DrawVolumeScale();
        }


        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(byte), typeof(VolumeScale), new FrameworkPropertyMetadata(OnMaximumChanged));

        public byte Maximum
        {
            get { return (byte)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as VolumeScale).DrawVolumeScale();
        }


        static VolumeScale()
        {
            // Makes WPF use the default style keyed by this type, which has to supply a template
            // containing PART_LayoutGrid.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VolumeScale), new FrameworkPropertyMetadata(typeof(VolumeScale)));
        }

        public VolumeScale()
        {
        }

        private Grid PART_LayoutGrid;

        /// <summary>
        /// Subscribes to SizeChanged because every position is computed from ActualWidth and
        /// ActualHeight, which are known only after layout.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            SizeChanged += OnSizeChanged;

            PART_LayoutGrid = this.Template.FindName("PART_LayoutGrid", this) as Grid;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawVolumeScale();
        }

        /// <summary>
        /// All callbacks end up here, and each variant rebuilds the grid from scratch, so switching
        /// ShowTicks leaves nothing of the other layout behind.
        /// </summary>
        private void DrawVolumeScale()
        {
            if (ShowTicks)
            {
                DrawVolumeScaleWithTicks();
            }
            else
            {
                DrawVolumeScaleWithoutTicks();
            }
        }

        /// <summary>
        /// Needs PART_LayoutGrid. If the dB range is empty or reversed, it returns before clearing,
        /// so the previous drawing stays.
        /// </summary>
        private void DrawVolumeScaleWithTicks()
        {
            if (PART_LayoutGrid != null)
            {
                // Fixed byte stops for the intermediate labels. They are in ascending order, which
                // the two searches below rely on.
                byte[] supportedDevices = { 0, 24, 36, 48, 60, 72, 96, 120, 144, 168, 248 };
                System.Collections.Generic.List<byte> markers = new System.Collections.Generic.List<byte>();

                if (VolumeHelper.FromByteTodB(Minimum) < VolumeHelper.FromByteTodB(Maximum))
                {
                    // Markers are ordered from Maximum to Minimum, so index 0 is always Maximum.
                    markers.Add(Maximum);

                    // Finds the first stop strictly above Maximum; if no stop is, the index ends
                    // at 11, one past the array.
                    int indexOfMaximum = 0;
                    for (; indexOfMaximum <= 10; indexOfMaximum++)
                    {
                        if (supportedDevices[indexOfMaximum] > Maximum)
                        {
                            break;
                        }
                    }
                    // Finds the last stop strictly below Minimum; if no stop is, the index ends at
                    // -1.
                    int indexOfMinimum = 10;
                    for (; indexOfMinimum >= 0; indexOfMinimum--)
                    {
                        if (supportedDevices[indexOfMinimum] < Minimum)
                        {
                            break;
                        }
                    }
                    // Copies the stops between the two indexes. Example: Maximum 10 and Minimum
                    // 130 give indexes 1 and 7, so the markers become 10, 24, 36, 48, 60, 72, 96,
                    // 120, 130. Both comparisons are strict, so a stop equal to Maximum or Minimum
                    // is not added twice. When Maximum's byte is above Minimum's, the range is
                    // empty and only the two ends remain.
                    for (int i = indexOfMaximum; i <= indexOfMinimum; i++)
                    {
                        markers.Add(supportedDevices[i]);
                    }

                    markers.Add(Minimum);

                    // Clearing happens only after the range check has passed, so each redraw
                    // starts from an empty layout.
                    PART_LayoutGrid.Children.Clear();
                    PART_LayoutGrid.RowDefinitions.Clear();
                    PART_LayoutGrid.ColumnDefinitions.Clear();

                    // Horizontal layout: labels go in a star-height top row and tick lines in an
                    // auto-height bottom row.
                    if (Orientation == Orientation.Horizontal)
                    {
                        if (markers != null)
                        {
                            Canvas canvasTop = new Canvas();
                            Canvas canvasBottom = new Canvas();
                            PART_LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            PART_LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                            PART_LayoutGrid.Children.Add(canvasTop);
                            PART_LayoutGrid.Children.Add(canvasBottom);
                            Grid.SetRow(canvasTop, 0);
                            Grid.SetRow(canvasBottom, 1);

                            // Right edge estimate of the last label kept. It starts at 0, but the
                            // first marker is kept anyway.
                            double lastInnerVolumeLabelPosition = 0;

                            for (int i = 0; i < markers.Count; i++)
                            {
                                TextBlock textBlockVolumeLabel = new TextBlock { Text = VolumeHelper.FromByteToAbsdB(markers[i]).ToString(), Foreground = this.Foreground, Padding = this.Padding, FontFamily = this.FontFamily, FontSize = this.FontSize, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom };
                                // Measuring with unlimited space fills DesiredSize now, before
                                // layout, so the label can be centred on its position.
                                textBlockVolumeLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                                // Takes the marker's fraction of the dB range measured from
                                // Minimum, reverses it and scales it to the space between the
                                // margins. Example: ActualWidth 200 and both margins 10; a marker
                                // halfway in dB gives 10 + 180 × 0.5 = 100, Maximum gives 10 and
                                // Minimum gives 190.
                                double position01 = TopLeftMargin + ((ActualWidth - TopLeftMargin - BottomRightMargin) * (1 - ((VolumeHelper.FromByteTodB(markers[i]) - VolumeHelper.FromByteTodB(Minimum)) / (VolumeHelper.FromByteTodB(Maximum) - VolumeHelper.FromByteTodB(Minimum)))));
                                System.Windows.Controls.Canvas.SetLeft(textBlockVolumeLabel, position01 - textBlockVolumeLabel.DesiredSize.Width / 2);
                                System.Windows.Controls.Canvas.SetBottom(textBlockVolumeLabel, 2);

                                // A label is kept if it is the first marker, if its byte is 48, or
                                // if its left edge estimate (position minus half the font size)
                                // lies beyond the last kept label's right edge estimate. Example:
                                // FontSize 12 and a kept label at 100 set the limit to 106; a
                                // marker at 110 (edge 104) is dropped and one at 115 (edge 109) is
                                // kept. The estimate uses FontSize, not the measured width, and
                                // Minimum is not forced, so it can be dropped.
                                if (i == 0 || markers[i] == 48 || position01 - (textBlockVolumeLabel.FontSize / 2) > lastInnerVolumeLabelPosition)
                                {
                                    canvasTop.Children.Add(textBlockVolumeLabel);

                                    // A 4-unit vertical tick at the same x, drawn only for labels
                                    // that are kept.
                                    Line lineVolumeMarker = new Line()
                                    {
                                        Y1 = 0,
                                        Y2 = 4,
                                        X1 = position01,
                                        X2 = position01,
                                        Fill = this.Foreground,
                                        Stroke = this.Foreground,
                                        StrokeThickness = 1,
                                    };
                                    canvasBottom.Children.Add(lineVolumeMarker);

                                    // Moves the limit to this label's right edge estimate, so only
                                    // kept labels push later ones away.
                                    lastInnerVolumeLabelPosition = position01 + (textBlockVolumeLabel.FontSize / 2);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Vertical layout: ticks go in an auto-width left column and labels in the
                        // star column, right-aligned 2 units from its edge. The same formula runs
                        // along ActualHeight, so Maximum is at the top.
                        if (markers != null)
                        {
                            Canvas canvasLeft = new Canvas();
                            Canvas canvasRight = new Canvas();
                            PART_LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                            PART_LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            PART_LayoutGrid.Children.Add(canvasRight);
                            PART_LayoutGrid.Children.Add(canvasLeft);
                            Grid.SetColumn(canvasLeft, 0);
                            Grid.SetColumn(canvasRight, 1);

                            double lastInnerVolumeLabelPosition = 0;

                            for (int i = 0; i < markers.Count; i++)
                            {
                                TextBlock textBlockVolumeLabel = new TextBlock { Text = VolumeHelper.FromByteToAbsdB(markers[i]).ToString(), Foreground = this.Foreground, Padding = this.Padding, FontFamily = this.FontFamily, FontSize = this.FontSize, TextAlignment = TextAlignment.Right, HorizontalAlignment = HorizontalAlignment.Stretch };
                                textBlockVolumeLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                                double position01 = TopLeftMargin + ((ActualHeight - TopLeftMargin - BottomRightMargin) * (1 - ((VolumeHelper.FromByteTodB(markers[i]) - VolumeHelper.FromByteTodB(Minimum)) / (VolumeHelper.FromByteTodB(Maximum) - VolumeHelper.FromByteTodB(Minimum)))));
                                System.Windows.Controls.Canvas.SetRight(textBlockVolumeLabel, 2);
                                // Centres the label vertically on its position using the measured
                                // height.
                                System.Windows.Controls.Canvas.SetTop(textBlockVolumeLabel, position01 - textBlockVolumeLabel.DesiredSize.Height / 2);

                                // Same thinning rule as the horizontal branch, applied along the
                                // height.
                                if (i == 0 || markers[i] == 48 || position01 - (textBlockVolumeLabel.FontSize / 2) > lastInnerVolumeLabelPosition)
                                {
                                    canvasRight.Children.Add(textBlockVolumeLabel);

                                    // A 4-unit horizontal tick at the label's y, drawn only for
                                    // labels that are kept.
                                    Line lineVolumeMarker = new Line()
                                    {
                                        Y1 = position01,
                                        Y2 = position01,
                                        X1 = 0,
                                        X2 = 4,
                                        Fill = this.Foreground,
                                        Stroke = this.Foreground,
                                        StrokeThickness = 1,
                                    };
                                    canvasLeft.Children.Add(lineVolumeMarker);

                                    lastInnerVolumeLabelPosition = position01 + (textBlockVolumeLabel.FontSize / 2);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same range check and marker list as the tick variant. It draws a single canvas
        /// wrapped in a Border that takes the control's Background, BorderBrush and
        /// BorderThickness.
        /// </summary>
        private void DrawVolumeScaleWithoutTicks()
        {
            if (PART_LayoutGrid != null)
            {
                byte[] supportedDevices = { 0, 24, 36, 48, 60, 72, 96, 120, 144, 168, 248 };
                System.Collections.Generic.List<byte> markers = new System.Collections.Generic.List<byte>();

                if (VolumeHelper.FromByteTodB(Minimum) < VolumeHelper.FromByteTodB(Maximum))
                {
                    markers.Add(Maximum);

                    int indexOfMaximum = 0;
                    for (; indexOfMaximum <= 10; indexOfMaximum++)
                    {
                        if (supportedDevices[indexOfMaximum] > Maximum)
                        {
                            break;
                        }
                    }
                    int indexOfMinimum = 10;
                    for (; indexOfMinimum >= 0; indexOfMinimum--)
                    {
                        if (supportedDevices[indexOfMinimum] < Minimum)
                        {
                            break;
                        }
                    }
                    for (int i = indexOfMaximum; i <= indexOfMinimum; i++)
                    {
                        markers.Add(supportedDevices[i]);
                    }

                    markers.Add(Minimum);

                    PART_LayoutGrid.Children.Clear();
                    PART_LayoutGrid.RowDefinitions.Clear();
                    PART_LayoutGrid.ColumnDefinitions.Clear();

                    if (Orientation == Orientation.Horizontal)
                    {
                        if (markers != null)
                        {
                            Canvas canvas = new Canvas();
                            Grid.SetRow(canvas, 0);

                            // Positions are still computed from the control's ActualWidth and
                            // ActualHeight; BorderThickness is not subtracted from them.
                            Border border = new Border() { Background = this.Background, BorderBrush = this.BorderBrush, BorderThickness = this.BorderThickness, CornerRadius = new CornerRadius(4) };
                            border.Child = canvas;

                            PART_LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                            PART_LayoutGrid.Children.Add(border);

                            double lastInnerVolumeLabelPosition = 0;

                            for (int i = 0; i < markers.Count; i++)
                            {
                                TextBlock textBlockVolumeLabel = new TextBlock { Text = VolumeHelper.FromByteToAbsdB(markers[i]).ToString(), Foreground = this.Foreground, Padding = this.Padding, FontFamily = this.FontFamily, FontSize = this.FontSize, TextAlignment = TextAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
                                textBlockVolumeLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                                double position01 = TopLeftMargin + ((ActualWidth - TopLeftMargin - BottomRightMargin) * (1 - ((VolumeHelper.FromByteTodB(markers[i]) - VolumeHelper.FromByteTodB(Minimum)) / (VolumeHelper.FromByteTodB(Maximum) - VolumeHelper.FromByteTodB(Minimum)))));
                                System.Windows.Controls.Canvas.SetLeft(textBlockVolumeLabel, position01 - textBlockVolumeLabel.DesiredSize.Width / 2);
                                // Centres the label across the height of the whole control.
                                System.Windows.Controls.Canvas.SetTop(textBlockVolumeLabel, (ActualHeight - textBlockVolumeLabel.DesiredSize.Height) / 2);

                                // Same thinning rule as with ticks, but only the label is added.
                                if (i == 0 || markers[i] == 48 || position01 - (textBlockVolumeLabel.FontSize / 2) > lastInnerVolumeLabelPosition)
                                {
                                    canvas.Children.Add(textBlockVolumeLabel);

                                    lastInnerVolumeLabelPosition = position01 + (textBlockVolumeLabel.FontSize / 2);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (markers != null)
                        {
                            Canvas canvas = new Canvas();
                            Grid.SetColumn(canvas, 0);

                            // Vertical layout: one star column holds the bordered canvas, and
                            // positions run along ActualHeight with Maximum at the top.
                            Border border = new Border() { Background = this.Background, BorderBrush = this.BorderBrush, BorderThickness = this.BorderThickness, CornerRadius = new CornerRadius(4) };
                            border.Child = canvas;

                            PART_LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            PART_LayoutGrid.Children.Add(border);

                            double lastInnerVolumeLabelPosition = 0;

                            for (int i = 0; i < markers.Count; i++)
                            {
                                TextBlock textBlockVolumeLabel = new TextBlock { Text = VolumeHelper.FromByteToAbsdB(markers[i]).ToString(), Foreground = this.Foreground, Padding = this.Padding, FontFamily = this.FontFamily, FontSize = this.FontSize, TextAlignment = TextAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                                textBlockVolumeLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                                double position01 = TopLeftMargin + ((ActualHeight - TopLeftMargin - BottomRightMargin) * (1 - ((VolumeHelper.FromByteTodB(markers[i]) - VolumeHelper.FromByteTodB(Minimum)) / (VolumeHelper.FromByteTodB(Maximum) - VolumeHelper.FromByteTodB(Minimum)))));
                                // Centres the label across the width of the whole control.
                                System.Windows.Controls.Canvas.SetLeft(textBlockVolumeLabel, (ActualWidth - textBlockVolumeLabel.DesiredSize.Width) / 2);
                                System.Windows.Controls.Canvas.SetTop(textBlockVolumeLabel, position01 - textBlockVolumeLabel.DesiredSize.Height / 2);

                                // Same thinning rule, measured along the height.
                                if (i == 0 || markers[i] == 48 || position01 - (textBlockVolumeLabel.FontSize / 2) > lastInnerVolumeLabelPosition)
                                {
                                    canvas.Children.Add(textBlockVolumeLabel);

                                    lastInnerVolumeLabelPosition = position01 + (textBlockVolumeLabel.FontSize / 2);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
