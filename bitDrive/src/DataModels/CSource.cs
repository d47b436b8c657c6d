/*
 * Models one source: a key, a name tag with its stated byte length, an enable state and an array
 * of input channels. It reads or writes these as a Source XML element that nests an InputChannels
 * element with one child per channel. The XML constructor parses each attribute in its own try
 * block, so a bad attribute falls back to its own default without disturbing the others. CopyFrom
 * and CopyTo move only Tag and IsEnabled, and only between objects that IsCopyCompatible accepts.
 * Clone builds a new source with a channel array of the same length and fills it with clones of
 * each CInputChannel.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    public class CSource : IData, ISource, IXmlSerializable, INotifyPropertyChanged, ICopyable, IDataCloneable
    {
        public byte Key { get; private set; }       // primary key

        /// <summary>
        /// Values for IsEnabled; the XML constructor falls back to SOURCE_DISABLED when the
        /// attribute cannot be read.
        /// </summary>
        public const byte SOURCE_ALWAYS_ENABLED = 255;
        public const byte SOURCE_ALWAYS_DISABLED = 254;
        public const byte SOURCE_ENABLED = 1;
        public const byte SOURCE_DISABLED = 0;

        private byte tagLength;
        public byte TagLength { get => tagLength; private set => SetField(ref tagLength, value); }

        private string tag;
        public string Tag { get => tag; set => SetField(ref tag, value); }

        private byte isEnabled;
        public byte IsEnabled { get => isEnabled; set => SetField(ref isEnabled, value); }   // always enabled, or enabled, or disabled, or always disabled

        public IInputChannel[] InputChannels { get; private set; }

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
            XmlElement sourceElement = document.CreateElement("Source");
            sourceElement.SetAttribute("Key", Key.ToString()); // mandatory attribute
            sourceElement.SetAttribute("TagLength", TagLength.ToString()); // mandatory attribute
            sourceElement.SetAttribute("Tag", Tag); // mandatory attribute
            sourceElement.SetAttribute("IsEnabled", IsEnabled.ToString()); // mandatory attribute
            XmlElement inputChannelsElement = document.CreateElement("InputChannels");
            // InputChannels must be non-null here; each channel builds its own element in the same
            // document, and the elements are appended in array order.
            for (int i = 0; i < InputChannels.Length; i++)
            {
                inputChannelsElement.AppendChild(InputChannels[i].CreateXmlElement(ref document));
            }
            sourceElement.AppendChild(inputChannelsElement);

            return sourceElement;
        }

        /// <summary>
        /// If node is null or not named Source, nothing is assigned: Key and IsEnabled stay 0, and
        /// Tag and InputChannels stay null.
        /// </summary>
        public CSource(XmlNode node)
        {
            if (node != null && node.Name == "Source")
            {
                try
                {
                    Key = Convert.ToByte(node.Attributes["Key"].Value);
                }
                catch
                {
                    Key = 0;
                }

                try
                {
                    TagLength = Convert.ToByte(node.Attributes["TagLength"].Value);
                }
                catch
                {
                    TagLength = 0;
                }

                try
                {
                    Tag = node.Attributes["Tag"].Value;
                }
                catch
                {
                    Tag = string.Empty;
                }

                try
                {
                    IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                }
                catch
                {
                    IsEnabled = SOURCE_DISABLED;
                }

                // This lookup has no try block, so a Source element without an InputChannels child
                // makes the constructor throw instead of falling back.
                XmlNode inputChannelsElement = node.SelectSingleNode("InputChannels");

                // Each child node becomes one CInputChannel in document order, so the array length
                // equals the child count.
                InputChannels = new CInputChannel[inputChannelsElement.ChildNodes.Count];
                for (int i = 0; i < inputChannelsElement.ChildNodes.Count; i++)
                {
                    InputChannels[i] = new CInputChannel(inputChannelsElement.ChildNodes[i]);
                }
            }
        }

        /// <summary>
        /// The compatibility check runs on this object with (source, this) and rejects null or a
        /// different runtime type. Only Tag and IsEnabled are copied, and their setters raise
        /// PropertyChanged when the values differ. Key, TagLength and the input channels are left
        /// untouched.
        /// </summary>
        public bool CopyFrom(ICopyable source)
        {
            if (IsCopyCompatible(source, this) == false)
            {
                return false;
            }

            Tag = ((CSource)source).Tag;
            IsEnabled = ((CSource)source).IsEnabled;

            return true;
        }

        public bool CopyTo(ICopyable destination)
        {
            // The destination decides compatibility, so a type that overrides the rule controls
            // whether the copy goes ahead.
            if (destination.IsCopyCompatible(this, destination) == false)
            {
                return false;
            }

            ((CSource)destination).Tag = Tag;
            ((CSource)destination).IsEnabled = IsEnabled;

            return true;
        }

        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            if (sourceToCheck == null || destinationToCheck == null)
            {
                return false;
            }
            // Runtime types must match exactly, so a subclass instance and a plain CSource are not
            // compatible.
            if (sourceToCheck.GetType() != destinationToCheck.GetType())
            {
                return false;
            }
          
            return true;
        }

        public IData Clone()
        {
            // The new source starts with an array of the same length whose slots are null until
            // the loop below fills them.
            CSource clonedData = new CSource(Key, TagLength, Tag, IsEnabled, (byte)InputChannels.Length);
            for (int i = 0; i < InputChannels.Length; i++)
            {
                // Each channel is cast to CInputChannel to reach its Clone, so every entry must be
                // that concrete type.
                clonedData.InputChannels[i] = (IInputChannel)((CInputChannel)InputChannels[i]).Clone();
            }
            return clonedData;
        }

        /// <summary>
        /// Assigns the backing fields directly, so construction raises no PropertyChanged. The
        /// input channel array is created empty (all null), and the caller must fill it, as Clone
        /// does.
        /// </summary>
        public CSource(byte key, byte tagLength, string tag, byte isEnabled, byte inputChannelsCount)
        {
            Key = key;
            this.tagLength = tagLength;
            this.tag = tag;
            this.isEnabled = isEnabled;

            InputChannels = new CInputChannel[inputChannelsCount];
        }
    }
}
