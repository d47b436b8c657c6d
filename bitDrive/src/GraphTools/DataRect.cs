namespace GraphTools
{
   /// <summary>
   /// The visible part of the data plane, given as its left bottom corner (x, y) plus width and
   /// height in data units. Example: (20, -24, 19980, 48) spans 20..20000 Hz and -24..24 dB.
   /// </summary>
   public struct DataRect
   {
      private readonly double xMin, yMin, width, height;

      public DataRect(double x, double y, double width, double height)
      {
         this.xMin = x;
         this.yMin = y;
         this.width = width;
         this.height = height;
      }

      public double XMin => xMin;
      public double YMin => yMin;
      public double XMax => xMin + width;
      public double YMax => yMin + height;
      public double Width => width;
      public double Height => height;
   }
}
