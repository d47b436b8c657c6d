/*
 * Stores a wizard as two bytes, Key and Id, written to and read from the Key and Id attributes of
 * a "Wizard" XML element; Clone returns a new instance holding the same two bytes.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    public class CWizard : IData, IWizard, INotifyPropertyChanged, IDataCloneable
    {
        #region - Attributes -
        /// <summary>
        /// Known Id values; Id itself is held as a plain byte, so values outside this enum are
        /// stored unchanged.
        /// </summary>
        public enum WizardIds : byte
        {
            NULL = 0x00,
            SETUP_01 = 0x01
        }

        public byte Key
        {
            get;
            // Key and Id use plain private setters rather than SetField, so neither raises
            // PropertyChanged.
            private set;
        }

        public byte Id
        {
            get;
            private set;
        }
        #endregion

        #region - Events -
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
        #endregion

        #region - IXmlSerializable -
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement xmlElementEqualizer = document.CreateElement("Wizard");
            xmlElementEqualizer.SetAttribute("Key", Key.ToString());
            xmlElementEqualizer.SetAttribute("Id", Id.ToString());
            return xmlElementEqualizer;
        }

        public CWizard(XmlNode node)
        {
            // A null node, or one not named "Wizard", leaves Key and Id at 0, the same result the
            // catch below gives for a missing or out-of-range attribute; an Id of 0 equals
            // WizardIds.NULL.
            if (node != null && node.Name == "Wizard")
            {
                try
                {
                    Key = Convert.ToByte(node.Attributes["Key"].Value);
                    Id = Convert.ToByte(node.Attributes["Id"].Value);
                }
                catch
                {
                    Key = 0;
                    Id = 0;
                }
            }
        }

        public CWizard(byte key, byte id)
        {
            Key = key;
            Id = id;
        }

        public IData Clone()
        {
            return new CWizard(this.Key, this.Id);
        }
        #endregion
    }
}
