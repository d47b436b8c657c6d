namespace GraphTools
{
   /// <summary>
   /// Spacing of a grid axis's lines: linear steps or decades.
   /// </summary>
   public enum GraphGridScaleType
   {
      Linear,
      Logarithmic
   }
}
