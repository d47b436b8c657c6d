namespace Controls
{
    /// <summary>
    /// Representation of crossover name.
    /// </summary>
    public class CrossoverNameItem
    {
        /// <summary>
        /// ItemValue is stored as given, with no range check.
        /// </summary>
        public byte ItemValue { get; set; } // crossover name
        public string ItemDisplay { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoverNameItem" /> class.
        /// </summary>
        public CrossoverNameItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoverNameItem" /> class.
        /// </summary>
        /// <param name="value">value</param>
        public CrossoverNameItem(byte value)
        {
            this.ItemValue = value;

            // Value 0 shows an empty name and 1 to 5 map to filter family names. Any value above 5
            // leaves ItemDisplay null rather than empty.
            switch (value)
            {
                case 0:
                    this.ItemDisplay = string.Empty;
                    break;

                case 1:
                    this.ItemDisplay = "Butterworth";
                    break;

                case 2:
                    this.ItemDisplay = "Linkwitz-Riley";
                    break;

                case 3:
                    this.ItemDisplay = "Bessel";
                    break;

                case 4:
                    this.ItemDisplay = "Chebyshev";
                    break;

                case 5:
                    this.ItemDisplay = "QLP";
                    break;
            }
        }
    }
}
