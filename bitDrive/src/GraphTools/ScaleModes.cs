namespace GraphTools
{
   /// <summary>
   /// How a plot maps its data to the screen: each axis is linear or logarithmic (base 10).
   /// </summary>
   public enum ScaleModes
   {
      Linear,
      LogX,
      LogY,
      LogXY
   }
}
