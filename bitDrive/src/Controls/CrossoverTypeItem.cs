/*
 * Pairs a crossover type byte with a one-character display string and a tooltip text, for use as a
 * selectable item. Only ToolTipText raises PropertyChanged, through SetField, so a bound tooltip
 * follows later text changes, while ItemValue and ItemDisplay are set once and never announced.
 */
namespace Controls
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Representation of crossover type.
    /// </summary>
    public class CrossoverTypeItem : INotifyPropertyChanged
    {
        public byte ItemValue { get; set; } // crossover type
        public string ItemDisplay { get; set; }
        public string ToolTipText
        {
            get { return this.toolTipText; }
            set { this.SetField(ref this.toolTipText, value); }
        }

        /// <summary>
        /// Starts empty rather than null, so an item made with the parameterless constructor still
        /// has a tooltip string.
        /// </summary>
        private string toolTipText = "";

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoverTypeItem" /> class.
        /// </summary>
        public CrossoverTypeItem()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CrossoverTypeItem" /> class.
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="toolTipText">tooltip text</param>
        public CrossoverTypeItem(byte value, string toolTipText)
        {
            this.ItemValue = value;
            this.ToolTipText = toolTipText;

            // Values 0 to 3 each get their own single-character string; any other value leaves
            // ItemDisplay null, as does the parameterless constructor.
            switch (value)
            {
                case 0:
                    this.ItemDisplay = "\xe900";
                    break;

                case 1:
                    this.ItemDisplay = "\xe901";
                    break;

                case 2:
                    this.ItemDisplay = "\xe902";
                    break;

                case 3:
                    this.ItemDisplay = "\xe903";
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default equality comparer finds the new value
        /// equal to the stored one, so setting the same tooltip twice fires one notification; the
        /// property name comes from the calling member through CallerMemberName.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }
    }
}
