/*
 * Holds one entry for an equalizer-type selector: a byte code plus display text. Changes to
 * ItemDisplay raise PropertyChanged so a bound list can refresh. ItemValue is a plain property and
 * raises no notification.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Controls
{
    public class InputEqualizerTypeItem : INotifyPropertyChanged
    {
        public byte ItemValue { get; set; }
        public string ItemDisplay
        {
            get { return itemDisplay; }
            set
            {
                this.SetField(ref itemDisplay, value, "ItemDisplay");
            }
        }

        private string itemDisplay = "";
        /// <summary>
        /// The parameterless form leaves ItemValue at 0 and ItemDisplay empty.
        /// </summary>
        public InputEqualizerTypeItem()
        {
        }

        public InputEqualizerTypeItem(byte value, string display)
        {
            this.ItemValue = value;
            // Display text is stored only for the three equalizer types listed. Any other value
            // leaves ItemDisplay at its initial value.
            switch (value)
            {
                case (byte)DataModels.CInputEqualizer.EqualizerTypes.None:
                    this.ItemDisplay = display;
                    break;
                case (byte)DataModels.CInputEqualizer.EqualizerTypes.Parametric:
                    this.ItemDisplay = display;
                    break;
                case (byte)DataModels.CInputEqualizer.EqualizerTypes.Graphic:
                    this.ItemDisplay = display;
                    break;
                default:
                    break;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Assigns and notifies only when the new value differs under the type's default equality,
        /// and returns whether it changed. Setting ItemDisplay to the same string raises nothing.
        /// CallerMemberName fills propertyName when no name is passed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
