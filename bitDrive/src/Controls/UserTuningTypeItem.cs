/*
 * Pairs a byte value with display text and offers the common helper for raising PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Controls
{
    public class UserTuningTypeItem : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Plain auto-properties, so changing them raises no PropertyChanged.
        /// </summary>
        public byte ItemValue { get; set; }
        public string ItemDisplay { get; set; }

        #endregion

        #region Ctor

        public UserTuningTypeItem()
        {

        }

        /// <summary>
        /// Values 0, 1 and 2 each take the given text; any other value leaves ItemDisplay null.
        /// </summary>
        public UserTuningTypeItem(byte value, string display)
        {
            ItemValue = value;

            switch (value)
            {
                case 0:
                    ItemDisplay = display;
                    break;
                case 2:
                    ItemDisplay = display;
                    break;
                case 1:
                    ItemDisplay = display;
                    break;
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Methods

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the default comparer finds the values equal.
        /// Otherwise it stores the value and raises PropertyChanged with the caller's member name.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }
}
