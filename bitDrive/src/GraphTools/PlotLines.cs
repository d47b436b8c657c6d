/*
 * Draws the plot's data as a polyline: each point is mapped to the screen by the plot's transform,
 * points that are not drawable are dropped, and nothing is drawn when fewer than two are left. The
 * optional fill is a closed figure down to PlotHeight, drawn before the stroke so the line stays
 * on top of it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace GraphTools
{
   /// <summary>
   /// A curve through the data points in their order, drawn with BorderBrush, BorderThickness and
   /// PlotDashStyle. With a FillBrush the area between the curve and the bottom of the view is
   /// filled.
   /// </summary>
   public class PlotLines : Plot
   {
      private DashStyle plotDashStyle = DashStyles.Solid;

      public DashStyle PlotDashStyle { get => plotDashStyle; set { plotDashStyle = value; InvalidateVisual(); } }

      protected override void OnRender(DrawingContext drawingContext)
      {
         CoordinateTransform transform = GetTransform();
         List<Point> points = new List<Point>();
         foreach (Point dataPoint in DataCollection)
         {
            Point p = transform.DataToScreen(dataPoint);
            // A dropped point is bridged: its neighbours are joined by one straight segment.
            if (IsDrawable(p))
            {
               points.Add(p);
            }
         }
         if (points.Count < 2)
         {
            return;
         }

         if (FillBrush != null)
         {
            StreamGeometry area = new StreamGeometry();
            using (StreamGeometryContext context = area.Open())
            {
               // The figure starts at the bottom below the first point and closes back along the
               // bottom; its segments are not stroked, so only the fill shows.
               context.BeginFigure(new Point(points[0].X, PlotHeight), true, true);
               context.PolyLineTo(points, false, false);
               context.LineTo(new Point(points[points.Count - 1].X, PlotHeight), false, false);
            }
            area.Freeze();
            drawingContext.DrawGeometry(FillBrush, null, area);
         }

         Pen pen = GetPen();
         if (pen != null)
         {
            pen.DashStyle = PlotDashStyle ?? DashStyles.Solid;
            pen.LineJoin = PenLineJoin.Round;
            StreamGeometry curve = new StreamGeometry();
            using (StreamGeometryContext context = curve.Open())
            {
               context.BeginFigure(points[0], false, false);
               context.PolyLineTo(points.GetRange(1, points.Count - 1), true, true);
            }
            curve.Freeze();
            drawingContext.DrawGeometry(null, pen, curve);
         }
      }
   }
}
