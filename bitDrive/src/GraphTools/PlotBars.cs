using System.Windows;
using System.Windows.Media;

namespace GraphTools
{
   /// <summary>
   /// One bar per data point, from the bottom of the view up to the point's value. A bar spans
   /// from its point's X to the next point's X; the last one reaches the right edge of the view.
   /// With the RTA's points at X = 0, 1, ... n-1 and a view n wide, every band gets an equal bar.
   /// </summary>
   public class PlotBars : Plot
   {
      protected override void OnRender(DrawingContext drawingContext)
      {
         CoordinateTransform transform = GetTransform();
         Pen pen = GetPen();
         for (int i = 0; i < DataCollection.Count; i++)
         {
            Point dataPoint = DataCollection[i];
            double xEnd = (i + 1 < DataCollection.Count) ? DataCollection[i + 1].X : DataView.XMax;
            Point bottomLeft = transform.DataToScreen(new Point(dataPoint.X, DataView.YMin));
            Point topRight = transform.DataToScreen(new Point(xEnd, dataPoint.Y));
            if (IsDrawable(bottomLeft) && IsDrawable(topRight))
            {
               drawingContext.DrawRectangle(FillBrush, pen, new Rect(bottomLeft, topRight));
            }
         }
      }
   }
}
