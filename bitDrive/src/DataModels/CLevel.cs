/*
 * Holds one level value tied to a memory reference and an output channel reference, and moves it
 * to and from a "Level" XML element: CreateXmlElement writes the MemoryRef, OutputChannelRef and
 * Value attributes, and the XmlNode constructor reads them back. Only Level raises
 * PropertyChanged, through SetField; the two references are set only at construction. Copying
 * between instances transfers just Level, once IsCopyCompatible has confirmed that both sides are
 * non-null and of the same runtime type.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    public class CLevel : IXmlSerializable, IData, ILevel, INotifyPropertyChanged,
                          ICopyable, IDataCloneable
    {
        #region - Constants -
        public const byte LEVEL_VALUE_0DB = 0x30;
        #endregion

        #region - Attributes -
        public byte MemoryRef
        {
            get;
            private set;
        }

        public byte OutputChannelRef
        {
            get;
            private set;
        }

        private byte level;
        public byte Level
        {
            get => level;
            // SetField compares first, so assigning the current value raises no PropertyChanged;
            // the event carries the name "Level" through CallerMemberName.
            set => SetField(ref level, value);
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

        /// <summary>
        /// Same equality test and assignment as SetField but without raising PropertyChanged, so
        /// the caller decides whether listeners hear about the change.
        /// </summary>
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
            XmlElement xmlElementLevel = document.CreateElement("Level");
            xmlElementLevel.SetAttribute(nameof(MemoryRef), MemoryRef.ToString());
            xmlElementLevel.SetAttribute(nameof(OutputChannelRef), OutputChannelRef.ToString());
            xmlElementLevel.SetAttribute("Value", Level.ToString());

            return xmlElementLevel;
        }
        #endregion

        #region - Constructors -
        public CLevel(XmlNode node)
        {
            // A null node, or one not named "Level", leaves all three values at 0 without
            // throwing.
            if (node != null && node.Name == "Level")
            {
                // Any failure, such as a missing attribute or Value="300" overflowing
                // Convert.ToByte, resets all three values to 0, even those already parsed.
                try
                {
                    MemoryRef = Convert.ToByte(node.Attributes[nameof(MemoryRef)].Value);
                    OutputChannelRef = Convert.ToByte(node.Attributes[nameof(OutputChannelRef)].Value);
                    Level = Convert.ToByte(node.Attributes["Value"].Value);
                }
                catch
                {
                    MemoryRef = 0;
                    OutputChannelRef = 0;
                    Level = 0;
                }
            }
        }
        #endregion

        #region - ICopyable -
        public bool CopyFrom(ICopyable source)
        {
            if (!IsCopyCompatible(source, this)) return false;

            // Only Level is transferred; the destination keeps its own MemoryRef and
            // OutputChannelRef.
            Level = ((CLevel)source).Level;

            return true;
        }

        public bool CopyTo(ICopyable destination)
        {
            // The destination's compatibility test runs first, and CopyFrom repeats it from the
            // destination side before assigning.
            if (!destination.IsCopyCompatible(this, destination)) return false;
            if (((CLevel)destination).CopyFrom(this) == false) return false;
            return true;
        }

        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            if (sourceToCheck == null || destinationToCheck == null) return false;
            if (sourceToCheck.GetType() != destinationToCheck.GetType()) return false;
            return true;
        }

        public IData Clone()
        {
            return new CLevel(this.MemoryRef, this.OutputChannelRef, this.Level);
        }

        public CLevel(byte memoryRef, byte outputChannelRef, byte level)
        {
            this.MemoryRef = memoryRef;
            this.OutputChannelRef = outputChannelRef;
            this.Level = level;
        }
        #endregion
    }
}
