/*
 * Holds a trigger's key and enable state and reads or writes them as a Trigger XML element with
 * two attributes. The nested enums give names to trigger kinds, actions and input polarity, but
 * none of this class's fields store them. Clone copies both values into a new instance through the
 * value constructor.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    public class CTrigger : IXmlSerializable, IData, ITrigger, INotifyPropertyChanged, IDataCloneable
    {
        public enum TriggerType : byte
        {
            TRIGGER_GP_HI_IN = 1,
            TRIGGER_GP_LO_IN = 2
        }

        public enum TriggerAction : byte
        {
            NO_ACTION = 0,
            SOURCE_CHANGE = 1,
            MEMORY_CHANGE = 2,
            FEATURE_ENABLE = 3,
            VOLUME_CHANGE = 4,
            USERTUNING_ENABLE = 5
        }

        public enum TriggerGpInActiveStateEnable : byte
        {
            ACTIVE_LOW = 0,
            ACTIVE_HIGH = 1
        }

        /// <summary>
        /// The protected setter lets derived types assign the key, while outside code can only read
        /// it.
        /// </summary>
        public byte Key { get; protected set; }     // primary key

        private byte isEnabled;
        public byte IsEnabled { get => isEnabled; set => SetField(ref isEnabled, value); }    // ON, OFF

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            return true;
        }

        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement triggerElement = document.CreateElement("Trigger");
            triggerElement.SetAttribute("Key", Key.ToString()); // mandatory attribute
            triggerElement.SetAttribute("IsEnabled", IsEnabled.ToString()); // mandatory attribute
           
            return triggerElement;
        }

        /// <summary>
        /// If node is null or not named Trigger, both values stay 0. A failure reading either
        /// attribute resets both to 0, discarding a Key that had already parsed.
        /// </summary>
        public CTrigger(XmlNode node)
        {
            if (node != null && node.Name == "Trigger")
            {
                try
                {
                    Key = Convert.ToByte(node.Attributes["Key"].Value);
                    IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                }
                catch
                {
                    Key = 0;
                    IsEnabled = 0;
                }
            }
        }


        /// <summary>
        /// IsEnabled already holds 0, so SetField sees no change here and raises no event.
        /// </summary>
        public CTrigger()
        {
            Key = 0;
            IsEnabled = 0;
        }

        /// <summary>
        /// IsEnabled goes through its setter, so a non-zero value would raise PropertyChanged, but
        /// no handler can be attached while the constructor is still running.
        /// </summary>
        public CTrigger(byte key, byte isEnabled)
        {
            Key = key;
            IsEnabled = isEnabled;
        }

        public IData Clone()
        {
            return new CTrigger(Key, IsEnabled);
        }
    }
}
