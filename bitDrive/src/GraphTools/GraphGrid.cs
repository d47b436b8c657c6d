/*
 * Draws grid lines as Line shapes in the GridAxes panel for an X range and a Y range, each on a
 * linear or base-10 logarithmic scale. A change to a range, a scale type, Foreground,
 * ForegroundGrid or ThicknessGrid invalidates the control, and OnRender then rebuilds all lines
 * through DrawGrid. The Get*Factors methods turn a value range and a pixel size into fractions
 * between 0 and 1, aiming for no more than one line per MIN_SPACE_BETWEEN_GRIDLINE pixels. The
 * DrawLinesAxe* methods turn those fractions into pixel positions. Range changes also raise
 * ValuesXChange or ValuesYChange with the current high and low values.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
namespace GraphTools
{
   /// <summary>
   /// Carries an axis range after a change: HighValue is the current maximum, LowValue the minimum.
   /// </summary>
   public class GraphGridValuesChangedEventArgs : EventArgs
   {
      double highValue, lowValue;
      public GraphGridValuesChangedEventArgs(double high, double low)
      {
         HighValue = high;
         LowValue = low;
      }
      public double HighValue { get => highValue; set => highValue = value; }
      public double LowValue { get => lowValue; set => lowValue = value; }
   }

   public partial class GraphGrid : UserControl
   {
      /// <summary>
      /// Initial bounds for both axes; the 10..10000 default is positive, so it also suits the
      /// logarithmic scale.
      /// </summary>
      private const double DEFAULT_MAXVALUE = 10000;
      private const double DEFAULT_MINVALUE = 10.0;
      /// <summary>
      /// The pixel size divided by this, truncated, caps how many lines an axis may get: 500 px
      /// gives 10, and anything under 50 px gives 0.
      /// </summary>
      private const double MIN_SPACE_BETWEEN_GRIDLINE = 50.0;
      private const double GRIDLABEL_TOPMARGIN = 10.0;
      private const double GRIDLABEL_LEFTMARGIN = 10.0;
      private static readonly Thickness DEFAULT_GRIDMARGIN = new Thickness(0, 0, 0, 0);
      private static readonly Color DEFAULT_FORECOLOR = Color.FromArgb(0xff, 0xf4, 0xf4, 0xf5);
      private static readonly Color DEFAULT_FORECOLOR_GRID = Color.FromArgb(0xff, 0xf4, 0xf4, 0xf5);
      private static readonly Color DEFAULT_BACKCOLOR = Color.FromArgb(0xff, 0x0f, 0x1e, 0x3c);

      /// <summary>
      /// Raised from the Min/Max property callbacks before the redraw, with both current bounds of
      /// that axis.
      /// </summary>
      public delegate void ValuesChangedHandler(object sender, GraphGridValuesChangedEventArgs e);
      public event ValuesChangedHandler ValuesXChange;
      public event ValuesChangedHandler ValuesYChange;
      public static DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(System.Windows.Media.Brush), typeof(GraphGrid),
         new FrameworkPropertyMetadata(new SolidColorBrush(DEFAULT_BACKCOLOR)));
      public static DependencyProperty ForegroundProperty = DependencyProperty.Register("Foreground", typeof(System.Windows.Media.Brush), typeof(GraphGrid),
         new FrameworkPropertyMetadata(new SolidColorBrush(DEFAULT_FORECOLOR), new PropertyChangedCallback(ForegroundChanged)));
      public static DependencyProperty ForegroundGridProperty = DependencyProperty.Register("ForegroundGrid", typeof(System.Windows.Media.Brush), typeof(GraphGrid),
         new FrameworkPropertyMetadata(new SolidColorBrush(DEFAULT_FORECOLOR_GRID), new PropertyChangedCallback(ForegroundGridChanged)));
      public static DependencyProperty ThicknessGridProperty = DependencyProperty.Register("ThicknessGrid", typeof(double), typeof(GraphGrid),
         new FrameworkPropertyMetadata(0.5, new PropertyChangedCallback(ThicknessGridChanged)));

      public static DependencyProperty MaxValueXProperty = DependencyProperty.Register("MaxValueX", typeof(double), typeof(GraphGrid),
         new FrameworkPropertyMetadata(DEFAULT_MAXVALUE, new PropertyChangedCallback(MaxValueXChanged)));
      public static DependencyProperty MinValueXProperty = DependencyProperty.Register("MinValueX", typeof(double), typeof(GraphGrid),
         new FrameworkPropertyMetadata(DEFAULT_MINVALUE, new PropertyChangedCallback(MinValueXChanged)));
      public static DependencyProperty MaxValueYProperty = DependencyProperty.Register("MaxValueY", typeof(double), typeof(GraphGrid),
         new FrameworkPropertyMetadata(DEFAULT_MAXVALUE, new PropertyChangedCallback(MaxValueYChanged)));
      public static DependencyProperty MinValueYProperty = DependencyProperty.Register("MinValueY", typeof(double), typeof(GraphGrid),
         new FrameworkPropertyMetadata(DEFAULT_MINVALUE, new PropertyChangedCallback(MinValueYChanged)));
      public static DependencyProperty ScaleTypeXProperty = DependencyProperty.Register("ScaleTypeX", typeof(GraphGridScaleType), typeof(GraphGrid),
         new FrameworkPropertyMetadata(GraphGridScaleType.Linear, new PropertyChangedCallback(ScaleTypeXChanged)));
      public static DependencyProperty ScaleTypeYProperty = DependencyProperty.Register("ScaleTypeY", typeof(GraphGridScaleType), typeof(GraphGrid),
         new FrameworkPropertyMetadata(GraphGridScaleType.Linear, new PropertyChangedCallback(ScaleTypeYChanged)));
      public GraphGrid()
      {
         InitializeComponent();
         // Prepare scale space (grid line near each other)
         logScale.Add(new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 });
         // Each row lists the mantissas per decade at which a logarithmic line is drawn. Rows run
         // from densest (every integer 1 to 9) to sparsest (1 only).
         logScale.Add(new double[] { 1, 2, 4, 6, 8 });
         logScale.Add(new double[] { 1, 5 });
         logScale.Add(new double[] { 1 });

         // Linear steps are 1, 2 or 5 times a power of ten, tried in that order.
         linSubScale.Add(1);
         linSubScale.Add(2);
         linSubScale.Add(5);
      }
      /// <summary>
      /// Draws nothing into drawingContext; it rebuilds the child Line elements instead, so each
      /// InvalidateVisual leads to a full regeneration.
      /// </summary>
      protected override void OnRender(DrawingContext drawingContext)
      {
         DrawGrid();
      }
      private List<double> linSubScale = new List<double>();
      private List<double[]> logScale = new List<double[]>();

      /// <summary>
      /// Clears all lines, then handles each axis on its own. An axis is skipped when its panel
      /// size is 0 or its range is empty or inverted. A logarithmic axis is also skipped when its
      /// minimum is 0 or negative, where Log10 is undefined.
      /// </summary>
      private void DrawGrid()
      {
         GridAxes.Children.Clear();
         if (GridAxes.ActualWidth > 0 && MaxValueX > MinValueX)
         {
            switch (ScaleTypeX)
            {
               case GraphGridScaleType.Linear:
                  var fx = GetFactorsLinearScale(GridAxes.ActualWidth, MaxValueX, MinValueX);
                  DrawLinesAxeXScale(fx);
                  break;
               case GraphGridScaleType.Logarithmic:
                  if (MinValueX <= 0)
                     break;
                  // The logarithmic axis is laid out in exponent space: 10..10000 becomes 1..4.
                  var f = GetFactorsLogarithmicScale(GridAxes.ActualWidth, Math.Log10(MaxValueX), Math.Log10(MinValueX));
                  DrawLinesAxeXScale(f);
                  break;

            }


         }
         if (GridAxes.ActualHeight > 0 && MaxValueY > MinValueY)
         {
            List<double> f;
            switch (ScaleTypeY)
            {
               case GraphGridScaleType.Linear:
                  f = GetFactorsLinearScale(GridAxes.ActualHeight, MaxValueY, MinValueY);
                  DrawLinesAxeYScale(f);
                  break;
               case GraphGridScaleType.Logarithmic:
                  if (MinValueY <= 0)
                     break;
                  f = GetFactorsLogarithmicScale(GridAxes.ActualHeight, Math.Log10(MaxValueY), Math.Log10(MinValueY));
                  DrawLinesAxeYScale(f);
                  break;
            }
         }
      }

      /// <summary>
      /// Places a vertical line at fraction f of the GridAxes width, spanning the GridLayout
      /// height; a null list draws nothing.
      /// </summary>
      private void DrawLinesAxeXScale(List<double> factors)
      {
         if (factors == null)
            return;

         foreach (var f in factors)
         {
            var x = f * GridAxes.ActualWidth;
            Line l = new Line()
            {
               Y1 = 0,
               Y2 = GridLayout.ActualHeight,
               X1 = x,
               X2 = x,
               StrokeThickness = 1,
               Stroke = GraphGridUserControl.Foreground
            };
            GridAxes.Children.Add(l);
         }
      }

      private void DrawLinesAxeYScale(List<double> factors)
      {
         if (factors == null)
            return;

         foreach (var f in factors)
         {
            // Flipped so fraction 0 sits at the bottom: with height 300, f = 0.25 gives y = 225.
            var y = GridAxes.ActualHeight - (f * GridAxes.ActualHeight);
            Line l = new Line()
            {
               X1 = 0,
               X2 = GridLayout.ActualWidth,
               Y1 = y,
               Y2 = y,
               StrokeThickness = 1,
               Stroke = GraphGridUserControl.Foreground
            };
            GridAxes.Children.Add(l);
         }
      }

      /// <summary>
      /// Picks a step of 1, 2 or 5 times a power of ten that gives no more than maxLine lines.
      /// Returns (v - min) / range for each multiple v of that step strictly inside the range.
      /// </summary>
      private List<double> GetFactorsLinearScale(double size, double maxVal, double minVal)
      {
         List<double> factors = new List<double>();
         bool found = false;

         double tr = Math.Abs(maxVal - minVal);
         double space;

         uint numGridLine = 1;
         uint maxLine = (uint)(Math.Truncate(Math.Abs(size) / MIN_SPACE_BETWEEN_GRIDLINE)); // space in pixel
         double factor = 1.0f;

         // Starts at the power of ten just above the range and lowers it until the range holds at
         // least maxLine whole steps. Example, 10..10000 on 500 px (maxLine 10): d goes 4, 3, 2
         // and stops at space 100, since 9990 / 100 gives 99.
         int d = (int)Math.Ceiling(Math.Log10(tr));
         while ((space = Math.Pow(10.0f, d)) != 0)
         {
            numGridLine = (uint)(tr / space);
            if (numGridLine >= maxLine)
               break;
            --d;
         }
         // If the descent ran until 10^d underflowed to 0, this steps d back up to the first
         // nonzero power.
         while (space == 0)
            space = Math.Pow(10.0f, d++);
         // Keeps the first step that gives at most maxLine lines. In the example, 100, 200 and 500
         // give 99, 49 and 19 lines, all too many.
         for (int i = 0; i < linSubScale.Count; i++)
         {
            factor = linSubScale[i] * space;
            numGridLine = (uint)(tr / factor);
            if (numGridLine <= maxLine)
            {
               found = true;
               break;
            }
         }
         // Falls back to whole powers of ten (linSubScale[0] is 1), raising d until the count
         // fits. In the example, 1000 gives 9 lines.
         if (!found)
         {
            int i = 0;
            while (numGridLine > maxLine)
            {
               space = Math.Pow(10.0f, d = d + 1);
               factor = linSubScale[i] * space;
               numGridLine = (uint)(tr / factor);

            }
         }
         // Bounds the step multiples strictly inside the range, dropping one that equals an end.
         // Example: minInd = ceil(10/1000) = 1. maxInd = floor(10000/1000) = 10, lowered to 9, so
         // lines sit at 1000..9000, the first at 990/9990 ≈ 0.099.
         int minInd = (int)Math.Ceiling(minVal / factor);
         if (minInd * factor == minVal)
            minInd++;
         int maxInd = (int)Math.Floor(maxVal / factor);
         if (maxInd * factor == maxVal)
            maxInd--;
         for (int i = minInd; i <= maxInd; i++)
         {
            factors.Add((i * factor - minVal) / tr);
         }

         return factors;
      }

      /// <summary>
      /// maxVal and minVal are log10 of the bounds, so tr counts decades. Uses the densest logScale
      /// row whose lines per decade times decades stays below maxLine, else the sparsest row. Then
      /// walks mantissa × 10^exponent upward from the minimum's decade.
      /// </summary>
      private List<double> GetFactorsLogarithmicScale(double size, double maxVal, double minVal)
      {
         List<double> factors = new List<double>();
         bool found = false;
         double tr = Math.Abs(maxVal - minVal);
         uint maxLine = (uint)(Math.Truncate(Math.Abs(size) / MIN_SPACE_BETWEEN_GRIDLINE)); // space in pixel
         var maxExp = Math.Ceiling(Math.Log10(Math.Pow(10, maxVal)));
         // Rounds the lower exponent down to its decade so the walk starts at or below the
         // minimum.
         var minExp = Math.Floor(Math.Log10(Math.Pow(10, minVal)));
         int i;
         for (i = 0; i < logScale.Count; i++)
         {
            // Example: 10..10000 (tr 3) on 500 px (maxLine 10). The rows give 27, 15 and then 6,
            // so the 1-and-5 row is used.
            if ((uint)(tr * logScale[i].Length) < maxLine)
            {
               found = true;
               break;
            }
         }
         if (!found)
            i = logScale.Count - 1;

         int ind = 0;
         while (true)
         {
            // Skips values at or below the minimum and stops at the first at or above the maximum.
            // The example yields 50, 100, 500, 1000 and 5000, at fractions 0.233, 0.333, 0.566,
            // 0.667 and 0.900.
            double v = Math.Log10(logScale[i][ind] * Math.Pow(10, minExp));
            if (v >= maxVal)
               break;
            else if (v > minVal)
               factors.Add((v - minVal) / tr);
            ind++;
            if (ind >= logScale[i].Length)
            {
               ind = 0;
               // After the last mantissa of a row the walk moves on to the next decade.
               minExp++;
            }
         }
         return factors;

      }

      #region Properties
      public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
      public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
      /// <summary>
      /// The colour and thickness callbacks only invalidate, which leads to OnRender rebuilding the
      /// lines.
      /// </summary>
      private static void ForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         if (uc == null)
            return;
         uc.InvalidateVisual();
      }

      public Brush ForegroundGrid { get => (Brush)GetValue(ForegroundGridProperty); set => SetValue(ForegroundGridProperty, value); }
      private static void ForegroundGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         if (uc == null)
            return;
         uc.InvalidateVisual();
      }
      public double ThicknessGrid { get => (double)GetValue(ThicknessGridProperty); set => SetValue(ThicknessGridProperty, value); }
      private static void ThicknessGridChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         if (uc == null)
            return;
         uc.InvalidateVisual();
      }
      public double MaxValueX
      {
         get => (double)GetValue(MaxValueXProperty);
         set => SetValue(MaxValueXProperty, value);
      }
      /// <summary>
      /// Raises ValuesXChange with both current bounds, then invalidates so the grid is redrawn for
      /// the new range; MinValueXChanged follows the same order.
      /// </summary>
      private static void MaxValueXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         var handler = uc.ValuesXChange;
         if (uc == null)
            return;
         if (handler != null)
            uc.ValuesXChange(uc, new GraphGridValuesChangedEventArgs(uc.MaxValueX, uc.MinValueX));
         uc.InvalidateVisual();
      }
      public double MinValueX
      {
         get => (double)GetValue(MinValueXProperty);
         set => SetValue(MinValueXProperty, value);
      }
      private static void MinValueXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         var handler = uc.ValuesXChange;
         if (uc == null)
            return;
         if (handler != null)
            uc.ValuesXChange(uc, new GraphGridValuesChangedEventArgs(uc.MaxValueX, uc.MinValueX));
         uc.InvalidateVisual();
      }
      public double MaxValueY
      {
         get => (double)GetValue(MaxValueYProperty);
         set => SetValue(MaxValueYProperty, value);
      }
      /// <summary>
      /// Y counterpart of the X range callbacks, raising ValuesYChange.
      /// </summary>
      private static void MaxValueYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         var handler = uc.ValuesYChange;
         if (uc == null)
            return;
         if (handler != null)
            uc.ValuesYChange(uc, new GraphGridValuesChangedEventArgs(uc.MaxValueY, uc.MinValueY));
         uc.InvalidateVisual();
      }
      public double MinValueY
      {
         get => (double)GetValue(MinValueYProperty);
         set => SetValue(MinValueYProperty, value);
      }
      private static void MinValueYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         var handler = uc.ValuesYChange;
         if (uc == null)
            return;
         if (handler != null)
            uc.ValuesYChange(uc, new GraphGridValuesChangedEventArgs(uc.MaxValueY, uc.MinValueY));
         uc.InvalidateVisual();
      }
      public GraphGridScaleType ScaleTypeX
      {
         get => (GraphGridScaleType)GetValue(ScaleTypeXProperty);
         set => SetValue(ScaleTypeXProperty, value);
      }
      /// <summary>
      /// A switch between linear and logarithmic only invalidates; the new scale takes effect in
      /// the next OnRender.
      /// </summary>
      private static void ScaleTypeXChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         if (uc == null)
            return;
         uc.InvalidateVisual();
      }
      public GraphGridScaleType ScaleTypeY
      {
         get => (GraphGridScaleType)GetValue(ScaleTypeYProperty);
         set => SetValue(ScaleTypeYProperty, value);
      }
      private static void ScaleTypeYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         var uc = d as GraphGrid;
         if (uc == null)
            return;
         uc.InvalidateVisual();
      }
      #endregion Properties
   }
}
