namespace Controls
{
    /// <summary>
    /// Representation of crossover order.
    /// </summary>
    public class CrossoverOrderItem
    {
        public byte ItemValue { get; set; } // crossover order
        public string ItemDisplay { get; set; }
        public float ItemSlope { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoverOrderItem" /> class.
        /// </summary>
        public CrossoverOrderItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoverOrderItem" /> class.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="slope">slope value</param>
        public CrossoverOrderItem(byte value, float slope)
        {
            this.ItemValue = value;
            // ToString uses the current culture and puts no space before the unit. 12 gives "12dB
            // / oct", and 4.5 may give "4,5dB / oct".
            this.ItemDisplay = slope.ToString() + "dB / oct";
            this.ItemSlope = slope;
        }
    }
}
