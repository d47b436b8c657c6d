using System.Windows;
using System.Windows.Media;

namespace GraphTools
{
   /// <summary>
   /// A marker of Width x Height centred on each data point (an EQ section's frequency and gain).
   /// Ellipse is a plain dot; AllPass1 and AllPass2 are the dot crossed by one or two vertical
   /// lines, for first- and second-order all-pass sections.
   /// </summary>
   public class PinpointMarker : Plot
   {
      public enum PinpointMarkerShape
      {
         Ellipse,
         AllPass1,
         AllPass2
      }

      private PinpointMarkerShape shape = PinpointMarkerShape.Ellipse;

      public PinpointMarkerShape Shape { get => shape; set { shape = value; InvalidateVisual(); } }

      protected override void OnRender(DrawingContext drawingContext)
      {
         CoordinateTransform transform = GetTransform();
         Pen pen = GetPen();
         double radiusX = Width / 2;
         double radiusY = Height / 2;
         foreach (Point dataPoint in DataCollection)
         {
            Point center = transform.DataToScreen(dataPoint);
            if (!IsDrawable(center))
            {
               continue;
            }
            drawingContext.DrawEllipse(FillBrush, pen, center, radiusX, radiusY);
            if (pen == null)
            {
               continue;
            }
            switch (Shape)
            {
               case PinpointMarkerShape.AllPass1:
                  drawingContext.DrawLine(pen, new Point(center.X, center.Y - radiusY), new Point(center.X, center.Y + radiusY));
                  break;
               case PinpointMarkerShape.AllPass2:
                  drawingContext.DrawLine(pen, new Point(center.X - radiusX / 3, center.Y - radiusY), new Point(center.X - radiusX / 3, center.Y + radiusY));
                  drawingContext.DrawLine(pen, new Point(center.X + radiusX / 3, center.Y - radiusY), new Point(center.X + radiusX / 3, center.Y + radiusY));
                  break;
            }
         }
      }
   }
}
