/*
 * Holds one choice for an output-channel link selector: a byte value, a display character chosen
 * from that value, and a tooltip that raises PropertyChanged when it changes. ItemValue and
 * ItemDisplay are plain auto-properties and raise no notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Controls
{


    public class OutputChannelLinkItem : INotifyPropertyChanged
    {
        public byte ItemValue { get; set; }
        public char ItemDisplay { get; set; }


        private string toolTipText = "";

        public string ToolTipText { get => toolTipText; set => SetField(ref toolTipText, value); }



        public OutputChannelLinkItem()
        {
        }

        /// <summary>
        /// Maps values 0 to 3 and 9 to fixed characters; any other value leaves ItemDisplay at its
        /// default '\0'.
        /// </summary>
        public OutputChannelLinkItem(byte value, string toolTipText)
        {
            ItemValue = value;
            ToolTipText = toolTipText;

            switch (value)
            {
                case 0:
                    ItemDisplay = '\ue900';
                    break;

                case 1:
                    ItemDisplay = '\ue901';
                    break;

                case 2:
                    ItemDisplay = '\ue903';
                    break;

                case 3:
                    ItemDisplay = '\ue904';
                    break;

                case 9:
                    ItemDisplay = '\ue902';
                    break;

                default:
                    break;
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Assigns the value and raises PropertyChanged only when it differs under the default
        /// equality comparer, and returns whether it changed; CallerMemberName supplies the calling
        /// property's name.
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
