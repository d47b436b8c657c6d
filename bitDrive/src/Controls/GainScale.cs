/*
 * Draws a gain scale into the templated PART_LayoutGrid by rebuilding canvases of TextBlock labels
 * and Line ticks from scratch. Every dependency property change and every size change calls
 * DrawGainScale, which picks one of three drawing methods from ShowLabels and ShowTicks. Each
 * method builds the same value list: Maximum first, then the fixed breakpoints from 24 down to -24
 * in steps of 6 that lie inside the range, then Minimum. Each value is then mapped linearly so
 * Maximum lands at TopLeftMargin and Minimum at the far edge less BottomRightMargin. Nothing is
 * drawn until OnApplyTemplate has found the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Controls
{
    ///<summary>
    /// This custom control is used to show a horizontal or vertical scale with ticks that indicate the breakpoints
    /// of the scale. If the control is used to display a vertical scale (Orientation = Orientation.Vertical)
    /// the Maximum property will show the 'upper' value while the Minimum property will show the 'lower' value. 
    /// If the control is used to display a horizontal scale (Orientation = Orientation.Horizontal) 
    /// the Maximum property will show the 'left' value while the Minimum property will show the 'right' value. 
    ///</summary>    
    public class GainScale : Control
    {
        /// <summary>
        /// Points the default style key at this type, so the control's template and its
        /// PART_LayoutGrid come from the style registered for GainScale.
        /// </summary>
        static GainScale()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(GainScale), new FrameworkPropertyMetadata(typeof(GainScale)));
        }

        #region CONSTANTS

        private const double TickSize = 4.0;
       
        #endregion
        
        #region FIELDS

        /// <summary>
        /// Set in OnApplyTemplate; while it is null every drawing method returns without doing
        /// anything.
        /// </summary>
        private Grid PART_LayoutGrid = null;
        
        #endregion

        #region DEPENDENCY PROPERTIES

        /// <summary>
        /// Defaults to vertical; changing it redraws at once through OnOrientationChanged.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(GainScale),
                new FrameworkPropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OnOrientationChanged)));

        /// <summary>
        /// Vertical or horizontal controls
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Each property callback redraws immediately, so setting several properties one after
        /// another rebuilds the scale once per setter.
        /// </summary>
        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as GainScale)).DrawGainScale();
        }

        /// <summary>
        /// Registered without an explicit default, so it starts as false; while ShowLabels is also
        /// false, DrawGainScale draws nothing.
        /// </summary>
        public static readonly DependencyProperty ShowTicksProperty =
           DependencyProperty.Register("ShowTicks", typeof(Boolean), typeof(GainScale),
               new FrameworkPropertyMetadata(new PropertyChangedCallback(OnShowTicksChanged)));

        public bool ShowTicks
        {
            get { return (bool)GetValue(ShowTicksProperty); }
            set { SetValue(ShowTicksProperty, value); }
        }

        private static void OnShowTicksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as GainScale)).DrawGainScale();
        }


        public static readonly DependencyProperty ShowLabelsProperty =
            DependencyProperty.Register("ShowLabels", typeof(Boolean), typeof(GainScale),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnShowLabelsChanged)));

        public bool ShowLabels
        {
            get { return (bool)GetValue(ShowLabelsProperty); }
            set { SetValue(ShowLabelsProperty, value); }
        }

        private static void OnShowLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as GainScale)).DrawGainScale();
        }


        public static readonly DependencyProperty TopLeftMarginProperty =
            DependencyProperty.Register("TopLeftMargin", typeof(Double), typeof(GainScale),
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnTopLeftMarginChanged)));

        /// <summary>
        /// Space requested outside scale boundaries in the top/left side
        /// </summary>
        [Description("top / left margin outside the scale")]
        [Category("Value")]
        public double TopLeftMargin
        {
            get { return (double)GetValue(TopLeftMarginProperty); }
            set { SetValue(TopLeftMarginProperty, value); }
        }

        private static void OnTopLeftMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GainScale).DrawGainScale();
        }


        public static readonly DependencyProperty BottomRightMarginProperty =
           DependencyProperty.Register("BottomRightMargin", typeof(Double), typeof(GainScale),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnBottomRightMarginChanged)));

        /// <summary>
        /// Space requested outside scale boundaries in the bottom/right side
        /// </summary>
        [Description("bottom / right margin outside the scale")]
        [Category("Value")]
        public double BottomRightMargin
        {
            get { return (double)GetValue(BottomRightMarginProperty); }
            set { SetValue(BottomRightMarginProperty, value); }
        }

        private static void OnBottomRightMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GainScale).DrawGainScale();
        }

        /// <summary>
        /// Minimum and Maximum both start at the type default 0.0, and drawing needs Minimum
        /// strictly below Maximum, so no scale appears until the range is set.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(Double), typeof(GainScale),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnMinimumChanged)));

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as GainScale)).DrawGainScale();
        }

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(Double), typeof(GainScale),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(OnMaximumChanged)));

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((d as GainScale)).DrawGainScale();
        }

        #endregion

        #region CONSTRUCTOR

        public GainScale()
        {

        }

        #endregion

        #region CONTROL METHODS
        /// <summary>
        /// Finds the layout grid in the applied template and hooks SizeChanged, because every label
        /// and tick position depends on ActualWidth or ActualHeight and must be recomputed when
        /// they change.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.SizeChanged += new SizeChangedEventHandler(OnSizeChanged);
            
            PART_LayoutGrid = Template.FindName("PART_LayoutGrid", this) as Grid;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawGainScale();
        }

        /// <summary>
        /// Chooses a drawing method from the two flags; when both are false no method runs and
        /// whatever was drawn earlier stays in the grid.
        /// </summary>
        private void DrawGainScale()
        {
            if (ShowLabels && ShowTicks)
            {
                DrawGainScaleWithLabelsAndTicks();
            }
            else if (ShowLabels && !ShowTicks)
            {
                DrawGainScaleLabelsOnly();
            }
            else if (!ShowLabels && ShowTicks)
            {
                DrawGainScaleTicksOnly();
            }
        }


        /// <summary>
        /// Draws labels and ticks side by side. Labels show Math.Abs of each value, so -12 and 12
        /// both read 12, whereas the labels-only variant keeps the sign.
        /// </summary>
        private void DrawGainScaleWithLabelsAndTicks()
        {
            if (PART_LayoutGrid != null)
            {
                // Breakpoints are ordered from highest to lowest; the index scans below rely on
                // this order and on the length of nine, whose last index is 8.
                var fullArray = new double[9] { 24, 18, 12, 6, 0, -6, -12, -18, -24 };
                var pointsList = new List<double>();

                
                // Guards the division by Maximum - Minimum below. When Minimum >= Maximum nothing
                // is cleared or redrawn, so the previous drawing remains.
                if (Minimum < Maximum)
                {
                    pointsList.Add(Maximum);

                    // top becomes the index of the first breakpoint not above Maximum. For Maximum
                    // = 15, the values 24 and 18 exceed it and 12 does not, so top = 2. If Maximum
                    // is below -24 the loop completes and top = 9.
                    int top = 0;

                    foreach (var item in fullArray)
                    {
                       if (item <= Maximum)
                        {
                            break;
                        }

                        top++;
                    }

                    // bottom walks back from index 8 to the last breakpoint not below Minimum. For
                    // Minimum = -15, the values -24 and -18 are below it and -12 is not, so bottom
                    // = 6.
                    int bottom = 8;

                    foreach (var item in fullArray.Reverse())
                    {
                        if (item >= Minimum)
                        {
                            break;
                        }

                        bottom--;
                    }

                    // Copies breakpoints top through bottom; the example adds 12, 6, 0, -6 and
                    // -12, giving 15, 12, 6, 0, -6, -12, -15. If the range holds no breakpoint,
                    // the loop runs zero times and only Maximum and Minimum remain. A Maximum or
                    // Minimum equal to a breakpoint appears twice and is drawn twice at the same
                    // spot.
                    for (int i = top; i <= bottom; i++)
                    {
                        pointsList.Add(fullArray[i]);
                    }

                    pointsList.Add(Minimum);

                    // Rows, columns and children are all discarded so each redraw starts from an
                    // empty grid instead of stacking new canvases on old ones.
                    PART_LayoutGrid.Children.Clear();
                    PART_LayoutGrid.RowDefinitions.Clear();
                    PART_LayoutGrid.ColumnDefinitions.Clear();

                    if (Orientation == Orientation.Horizontal)
                    {
                        if (pointsList != null)
                        {
                            var canvasLabel = new Canvas();
                            var canvasTick = new Canvas();

                            // The label canvas goes in the first, 4-unit row and the tick canvas
                            // in the second, FontSize-high row. Canvases do not clip by default,
                            // so labels anchored 2 units above their canvas bottom extend upward
                            // beyond that row.
                            PART_LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(4) });
                            PART_LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(this.FontSize) });

                            PART_LayoutGrid.Children.Add(canvasLabel);
                            PART_LayoutGrid.Children.Add(canvasTick);

                            Grid.SetRow(canvasLabel, 0);
                            Grid.SetRow(canvasTick, 1);

                            for (int i = 0; i < pointsList.Count; i++)
                            {
                                var tBlock = new TextBlock()
                                {
                                    Text = Math.Abs(pointsList[i]).ToString(),
                                    Foreground = this.Foreground,
                                    Padding = Padding,
                                    FontFamily = this.FontFamily,
                                    FontSize = this.FontSize,
                                    TextAlignment = TextAlignment.Center,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Bottom
                                };

                                // Measuring with unlimited space fills DesiredSize before layout
                                // runs, so each label can be centred on its position by
                                // subtracting half its width.
                                tBlock.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

                                // factor is 0 for Maximum and 1 for Minimum. With Maximum 15,
                                // Minimum -15, a value of 0, ActualWidth 200 and margins of 10,
                                // factor = 1 - 15/30 = 0.5 and x = 10 + 180 * 0.5 = 100.
                                var factor = 1 - (pointsList[i] - Minimum) / (Maximum - Minimum);
                                var x = TopLeftMargin + (this.ActualWidth - TopLeftMargin - BottomRightMargin) * factor;

                                Canvas.SetLeft(tBlock, x - tBlock.DesiredSize.Width / 2);
                                Canvas.SetBottom(tBlock, 2);

                                canvasLabel.Children.Add(tBlock);

                                // Each tick is a 4-unit vertical stroke at its label's x, drawn
                                // from the top of the tick canvas.
                                var ln = new Line()
                                {
                                    Y1 = 0,
                                    Y2 = 4,
                                    X1 = x,
                                    X2 = x,
                                    Fill = this.Foreground,
                                    Stroke = this.Foreground,
                                    StrokeThickness = 1
                                };

                                canvasTick.Children.Add(ln);
                            }
                        }
                    }
                    else //Orientation == Orientation.Vertical
                    {
                        if (pointsList != null)
                        {
                            var canvasLabel = new Canvas();
                            var canvasTick = new Canvas();

                            // The vertical layout puts ticks in a 4-unit first column and labels
                            // in a FontSize-wide second column.
                            PART_LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4) });
                            PART_LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(this.FontSize) });

                            PART_LayoutGrid.Children.Add(canvasLabel);
                            PART_LayoutGrid.Children.Add(canvasTick);

                            Grid.SetColumn(canvasTick, 0);
                            Grid.SetColumn(canvasLabel, 1);

                            for (int i = 0; i < pointsList.Count; i++)
                            {
                                var tBlock = new TextBlock()
                                {
                                    Text = Math.Abs(pointsList[i]).ToString(),
                                    Foreground = this.Foreground,
                                    Padding = Padding,
                                    FontFamily = this.FontFamily,
                                    FontSize = this.FontSize,
                                    TextAlignment = TextAlignment.Right,
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
                                };

                                tBlock.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

                                // Each label takes the label column's width, and right alignment
                                // ends its text at that column's right edge. DesiredSize was
                                // measured before this line, so the vertical centring below uses
                                // the natural text height.
                                tBlock.Width = PART_LayoutGrid.ColumnDefinitions[1].Width.Value;

                                var factor = 1 - (pointsList[i] - Minimum) / (Maximum - Minimum);
                                // Same mapping as the horizontal case but along ActualHeight, so
                                // Maximum sits at the top margin and larger values are drawn
                                // higher.
                                var y = TopLeftMargin + (this.ActualHeight - TopLeftMargin - BottomRightMargin) * factor;

                                Canvas.SetLeft(tBlock, 2);
                                Canvas.SetTop(tBlock, y - tBlock.DesiredSize.Height / 2);

                                canvasLabel.Children.Add(tBlock);

                                // Each tick is a 4-unit horizontal stroke at its label's y,
                                // running across the tick column.
                                var ln = new Line()
                                {
                                    Y1 = y,
                                    Y2 = y,
                                    X1 = 0,
                                    X2 = 4,
                                    Fill = this.Foreground,
                                    Stroke = this.Foreground,
                                    StrokeThickness = 1
                                };

                                canvasTick.Children.Add(ln);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws signed labels, with no ticks, inside a Border with a 4-unit corner radius that
        /// takes the control's Background, BorderBrush and BorderThickness.
        /// </summary>
        private void DrawGainScaleLabelsOnly()
        {
            if (PART_LayoutGrid != null)
            {
                var fullArray = new double[9] { 24, 18, 12, 6, 0, -6, -12, -18, -24 };
                var pointsList = new List<double>();

                
                if (Minimum < Maximum)
                {
                    pointsList.Add(Maximum);

                    int top = 0;

                    foreach (var item in fullArray)
                    {
                        if (item <= Maximum)
                        {
                            break;
                        }

                        top++;
                    }

                    int bottom = 8;

                    foreach (var item in fullArray.Reverse())
                    {
                        if (item >= Minimum)
                        {
                            break;
                        }

                        bottom--;
                    }

                    for (int i = top; i <= bottom; i++)
                    {
                        pointsList.Add(fullArray[i]);
                    }

                    pointsList.Add(Minimum);

                    PART_LayoutGrid.Children.Clear();
                    PART_LayoutGrid.RowDefinitions.Clear();
                    PART_LayoutGrid.ColumnDefinitions.Clear();

                    if (Orientation == Orientation.Horizontal)
                    {
                        if (pointsList != null)
                        {
                            var canvas = new Canvas();

                            Grid.SetRow(canvas, 0);

                            var border = new Border()
                            {
                                Background = this.Background,
                                BorderBrush = this.BorderBrush,
                                BorderThickness = this.BorderThickness,
                                CornerRadius = new CornerRadius(4)
                            };

                            border.Child = canvas;

                            // A single FontSize-high row holds the bordered canvas; the Border
                            // stays in row 0 by default.
                            PART_LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(this.FontSize) });
                            PART_LayoutGrid.Children.Add(border);

                            for (int i = 0; i < pointsList.Count; i++)
                            {
                                var tBlock = new TextBlock()
                                {
                                    Text = pointsList[i].ToString(),
                                    Foreground = this.Foreground,
                                    Padding = Padding,
                                    FontFamily = this.FontFamily,
                                    FontSize = this.FontSize,
                                    TextAlignment = TextAlignment.Center,
                                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                                };

                                tBlock.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

                                var factor = 1 - (pointsList[i] - Minimum) / (Maximum - Minimum);
                                var x = TopLeftMargin + (this.ActualWidth - TopLeftMargin - BottomRightMargin) * factor;

                                Canvas.SetLeft(tBlock, x - tBlock.DesiredSize.Width / 2);
                                // Labels are centred across the control's ActualHeight rather than
                                // the row height, so they sit on the middle line of the whole
                                // control.
                                Canvas.SetTop(tBlock, (this.ActualHeight - tBlock.DesiredSize.Height) / 2);

                                canvas.Children.Add(tBlock);
                            }
                        }
                    }
                    else //Orientation == Orientation.Vertical
                    {
                        if (pointsList != null)
                        {
                            var canvas = new Canvas();

                            Grid.SetColumn(canvas, 0);

                            var border = new Border()
                            {
                                Background = this.Background,
                                BorderBrush = this.BorderBrush,
                                BorderThickness = this.BorderThickness,
                                CornerRadius = new CornerRadius(4)
                            };

                            border.Child = canvas;

                            // A single FontSize-wide column holds the bordered canvas in the
                            // vertical variant.
                            PART_LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(this.FontSize) });
                            PART_LayoutGrid.Children.Add(border);

                            for (int i = 0; i < pointsList.Count; i++)
                            {
                                var tBlock = new TextBlock()
                                {
                                    Text = pointsList[i].ToString(),
                                    Foreground = this.Foreground,
                                    Padding = Padding,
                                    FontFamily = this.FontFamily,
                                    FontSize = this.FontSize,
                                    TextAlignment = TextAlignment.Center,
                                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                                };

                                tBlock.Measure(new System.Windows.Size(Double.PositiveInfinity, Double.PositiveInfinity));

                                var factor = 1 - (pointsList[i] - Minimum) / (Maximum - Minimum);
                                var y = TopLeftMargin + (this.ActualHeight - TopLeftMargin - BottomRightMargin) * factor;

                                // Labels are centred horizontally across ActualWidth, and
                                // vertically on the mapped y.
                                Canvas.SetLeft(tBlock, (this.ActualWidth - tBlock.DesiredSize.Width) / 2);
                                Canvas.SetTop(tBlock, y - tBlock.DesiredSize.Height / 2);

                                canvas.Children.Add(tBlock);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws only ticks, in one 4-unit row or column, using the same value list and position
        /// mapping as the other two methods.
        /// </summary>
        private void DrawGainScaleTicksOnly()
        {
            if (PART_LayoutGrid != null)
            {
                var fullArray = new double[9] { 24, 18, 12, 6, 0, -6, -12, -18, -24 };
                var pointsList = new List<double>();


                if (Minimum < Maximum)
                {
                    pointsList.Add(Maximum);

                    int top = 0;

                    foreach (var item in fullArray)
                    {
                        if (item <= Maximum)
                        {
                            break;
                        }

                        top++;
                    }

                    int bottom = 8;

                    foreach (var item in fullArray.Reverse())
                    {
                        if (item >= Minimum)
                        {
                            break;
                        }

                        bottom--;
                    }

                    for (int i = top; i <= bottom; i++)
                    {
                        pointsList.Add(fullArray[i]);
                    }

                    pointsList.Add(Minimum);

                    PART_LayoutGrid.Children.Clear();
                    PART_LayoutGrid.RowDefinitions.Clear();
                    PART_LayoutGrid.ColumnDefinitions.Clear();

                    if (Orientation == Orientation.Horizontal)
                    {
                        if (pointsList != null)
                        {
                            var canvas = new Canvas();

                            PART_LayoutGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(4) });
                            PART_LayoutGrid.Children.Add(canvas);

                            Grid.SetRow(canvas, 0);

                            for (int i = 0; i < pointsList.Count; i++)
                            {
                                var factor = 1 - (pointsList[i] - Minimum) / (Maximum - Minimum);
                                var x = TopLeftMargin + (this.ActualWidth - TopLeftMargin - BottomRightMargin) * factor;

                                var ln = new Line()
                                {
                                    Y1 = 0,
                                    Y2 = 4,
                                    X1 = x,
                                    X2 = x,
                                    Fill = this.Foreground,
                                    Stroke = this.Foreground,
                                    StrokeThickness = 1
                                };

                                canvas.Children.Add(ln);
                            }
                        }
                    }
                    else //Orientation == Orientation.Vertical
                    {
                        if (pointsList != null)
                        {
                            var canvas = new Canvas();

                            PART_LayoutGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4) });
                            PART_LayoutGrid.Children.Add(canvas);

                            Grid.SetColumn(canvas, 0);

                            for (int i = 0; i < pointsList.Count; i++)
                            {
                                // Uses the same y formula as the labelled vertical variant, so
                                // ticks from either method mark the same values at the same
                                // heights.
                                var factor = 1 - (pointsList[i] - Minimum) / (Maximum - Minimum);
                                var y = TopLeftMargin + (this.ActualHeight - TopLeftMargin - BottomRightMargin) * factor;

                                var ln = new Line()
                                {
                                    Y1 = y,
                                    Y2 = y,
                                    X1 = 0,
                                    X2 = 4,
                                    Fill = this.Foreground,
                                    Stroke = this.Foreground,
                                    StrokeThickness = 1
                                };

                                canvas.Children.Add(ln);
                            }
                        }
                    }
                }
            }
        }
      
        #endregion
    }
}
