/*
 * Wraps a byte value and its display text as a bindable item that raises PropertyChanged when the
 * text changes. The two-argument constructor stores any byte as ItemValue, but it copies the
 * display text only when the byte equals the LowShelf, HighShelf or PeakingEQ constant of
 * CEqualizerType. Any other byte leaves ItemDisplay as an empty string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Controls
{
    public class EqualizerTypeItem : INotifyPropertyChanged
    {
        public byte ItemValue { get; set; }
        public String ItemDisplay
        {
            get
            {
                return itemDisplay;
            }
            set
            {
                SetField(ref itemDisplay, value);
            }
        }

        private String itemDisplay = "";

        public EqualizerTypeItem() { }
        public EqualizerTypeItem(Byte value, String display)
        {
      
            ItemValue = value;

            // Unmatched values fall through the switch, which has no default, so ItemDisplay keeps
            // its initial empty string.
            switch (value)
            {
                case (byte)DataModels.CEqualizerType.LowShelf:
                    {
                        ItemDisplay = display;
                        break;
                    }
                case (byte)DataModels.CEqualizerType.HighShelf :
                    {
                        ItemDisplay = display;
                        break;
                    }
                case (byte)DataModels.CEqualizerType.PeakingEQ:
                    {
                        ItemDisplay = display;
                        break;
                    }
            }        
        }


        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false and raises no event when the new value equals the old one by the
            // default comparer, so reassigning the same text does not notify bindings.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
