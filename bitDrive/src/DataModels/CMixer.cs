/*
 * Holds one mixer routing entry: a source reference, an output channel reference and one signed
 * send level per input channel of that source. It reads and writes this as a Mixer XML element
 * whose Sends attribute is a comma-separated list. Clone and the value constructor copy the send
 * array element by element, so a clone never shares its Sends array with the original.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    public class CMixer : IXmlSerializable, IData, IMixer, INotifyPropertyChanged, IDataCloneable
    {
        public byte SourceRef { get; private set; }     // foreign key that refers to the source 

        public byte OutputChannelRef { get; private set; }     // foreign key that refers to the output channel
   
        public sbyte[] Sends { get; private set; }     // sends for each input channel of the source

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Returns false and raises nothing when the new value equals the current one by default
        /// equality; otherwise it stores the value and raises PropertyChanged with the calling
        /// property's name.
        /// </summary>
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
            XmlElement mixerElement = document.CreateElement("Mixer");
            mixerElement.SetAttribute("SourceRef", SourceRef.ToString()); // mandatory attribute
            mixerElement.SetAttribute("OutputChannelRef", OutputChannelRef.ToString()); // mandatory attribute
            // string.Join writes the signed values as they are, e.g. {-3, 0, 12} becomes
            // "-3,0,12", which the XML constructor parses back into the same array.
            mixerElement.SetAttribute("Sends", string.Join(",", Sends)); // mandatory attribute

            return mixerElement;
        }

        /// <summary>
        /// If node is null or not named Mixer, nothing is assigned, so both references stay 0 and
        /// Sends stays null.
        /// </summary>
        public CMixer(XmlNode node)
        {
            if (node != null && node.Name == "Mixer")
            {
                try
                {
                    SourceRef = Convert.ToByte(node.Attributes["SourceRef"].Value);

                    OutputChannelRef = Convert.ToByte(node.Attributes["OutputChannelRef"].Value);

                    // RemoveEmptyEntries turns an empty attribute into an empty array and "1,,2"
                    // into {1, 2}.
                    Sends = node.Attributes["Sends"].Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToSByte(f)).ToArray();
                }
                catch
                {
                    // A missing attribute or a value outside the byte or sbyte range lands here,
                    // and all three properties are reset, discarding anything already parsed.
                    SourceRef = 0;
                    OutputChannelRef = 0;
                    Sends = Array.Empty<sbyte>();
                }
            }
        }

        public IData Clone()
        {
            return new CMixer(SourceRef, OutputChannelRef, Sends);
        }

        public CMixer(byte sourceRef, byte outputChannelRef, sbyte[] sends)
        {
            SourceRef = sourceRef;
            OutputChannelRef = outputChannelRef;

            // A null argument leaves Sends null rather than an empty array.
            if (sends == null)
            {
                Sends = null;
                return;
            }

            Sends = new sbyte[sends.Length];
            for (int i = 0; i < sends.Length; i++)
            {
                Sends[i] = sends[i];
            }
        }

        public void ResetSends()
        {
            // Sets every send level to 0 and keeps the array length, so the per-input-channel
            // layout is preserved.
            Array.Clear(Sends, 0, Sends.Length);
        }
    }
}
