using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;

namespace GraphTools
{
   /// <summary>
   /// A data series drawn in code on the graph's PART_PlotCanvas. The graph hands over the canvas
   /// size (PlotWidth, PlotHeight); DataView is the part of the data plane that fills it, mapped
   /// with CoordinateTransform in the plot's ScaleMode. Changing the data, the view or a brush
   /// redraws the plot.
   /// </summary>
   public abstract class Plot : FrameworkElement
   {
      private double plotWidth, plotHeight;
      private DataRect dataView;
      private ScaleModes scaleMode = ScaleModes.Linear;
      private Brush borderBrush, fillBrush;
      private double borderThickness = 1.0;
      private readonly ObservableCollection<Point> dataCollection = new ObservableCollection<Point>();

      protected Plot()
      {
         dataCollection.CollectionChanged += DataCollection_CollectionChanged;
      }

      public double PlotWidth { get => plotWidth; set => plotWidth = value; }
      public double PlotHeight { get => plotHeight; set => plotHeight = value; }

      /// <summary>
      /// The data points, in data units.
      /// </summary>
      public ObservableCollection<Point> DataCollection => dataCollection;

      public DataRect DataView { get => dataView; set { dataView = value; InvalidateVisual(); } }
      public ScaleModes ScaleMode { get => scaleMode; set { scaleMode = value; InvalidateVisual(); } }
      public Brush BorderBrush { get => borderBrush; set { borderBrush = value; InvalidateVisual(); } }
      public double BorderThickness { get => borderThickness; set { borderThickness = value; InvalidateVisual(); } }
      public Brush FillBrush { get => fillBrush; set { fillBrush = value; InvalidateVisual(); } }

      private void DataCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         InvalidateVisual();
      }

      /// <summary>
      /// The mapping from DataView to the plot canvas, origin at the left bottom.
      /// </summary>
      protected CoordinateTransform GetTransform()
      {
         return CoordinateTransform.FromRects(DataView, new Rect(0, 0, PlotWidth, PlotHeight), ScaleMode);
      }

      /// <summary>
      /// The outline pen, or null when there is no brush or no thickness.
      /// </summary>
      protected Pen GetPen()
      {
         if (BorderBrush == null || !(BorderThickness > 0))
         {
            return null;
         }
         return new Pen(BorderBrush, BorderThickness);
      }

      /// <summary>
      /// A point that a log mode cannot place (zero or negative value) maps to NaN or infinity.
      /// </summary>
      protected static bool IsDrawable(Point p)
      {
         return !double.IsNaN(p.X) && !double.IsNaN(p.Y) && !double.IsInfinity(p.X) && !double.IsInfinity(p.Y);
      }
   }
}
