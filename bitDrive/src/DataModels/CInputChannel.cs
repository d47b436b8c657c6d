/*
 * Models an input channel with a tag, a paint value, enabled and digital-clip bytes, a sensitivity
 * byte with a float factor and an optional float scale, a maximum delay, and an Info byte list. It
 * raises PropertyChanged through SetField when its settable values change. The channel can be
 * written to and read from an "InputChannel" XML element. Floats use the invariant culture, and
 * the lists are stored as comma-separated text. SourceRef is set only by the full constructor and
 * carried by Clone; it is not part of the XML. Clone hands a copied Info list to that constructor,
 * which also copies the scale array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using DataInterfaces;

namespace DataModels
{
    public class CInputChannel : IXmlSerializable, IData, IInputChannel, INotifyPropertyChanged, IDataCloneable
    {
        public const byte INPUTCHANNEL_ALWAYS_ENABLED = 0xFF;
        public const byte INPUTCHANNEL_ALWAYS_DISABLED = 0xFE;
        public const byte INPUTCHANNEL_ENABLED = 0x01;
        public const byte INPUTCHANNEL_DISABLED = 0x00;
        public const uint INPUTCHANNEL_PAINT_NOT_DEFINED = 0x00000000;

        private byte tagLength;
        private string tag;
        private uint paint;
        private byte isEnabled;
        private byte digitalClip;
        private byte digitalClipEnabled;
        private byte sensitivity;
        private List<byte> info;
        //==========================================================================================================
        //================================= INTERFACE DEFINED PROPERTY OVERRIDES ===================================
        //==========================================================================================================
        public byte SourceRef { get; private set; }
        public byte Key { get; private set; }
        public byte TagLength
        {
            get { return this.tagLength; }
            private set { this.SetField(ref this.tagLength, value); }
        }
        public string Tag
        {
            get { return this.tag; }
            set { this.SetField(ref this.tag, value); }
        }
        public uint Paint
        {
            get { return this.paint; }
            set { this.SetField(ref this.paint, value); }
        }
        public byte IsEnabled
        {
            get { return isEnabled; }
            set { this.SetField(ref this.isEnabled, value); }
        }

        public byte DigitalClip
        {
            get { return this.digitalClip; }
            set { this.SetField(ref this.digitalClip, value); }
        }
        /// <summary>
        /// Only the constructors can change this value; it has no public setter.
        /// </summary>
        public byte DigitalClipEnabled { get { return this.digitalClipEnabled; } private set { this.SetField(ref this.digitalClipEnabled, value); } }
        public float[] SensitivityScale { get; private set; }
        public float SensitivityFactor { get; private set; }
        public byte Sensitivity 
        { 
            get { return this.sensitivity; } 
            set { this.SetField(ref this.sensitivity, value); } 
        }
        /// <summary>
        /// SetField compares Lists by reference. Assigning a different list with the same contents
        /// still raises PropertyChanged, but changing the current list in place raises nothing.
        /// </summary>
        public List<byte> Info { get { return this.info; } set { this.SetField(ref this.info, value); } }
        public float MaximumDelayInSamples { get; private set; }
        // Delegate for name change notifications
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The event carries the calling property's name through CallerMemberName. If the value is
        /// unchanged, nothing is stored and no event is raised.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            return true;
        }

        //==========================================================================================================
        //=================================== XML METHODS ==========================================================
        //==========================================================================================================
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement xmlelement = document.CreateElement("InputChannel");

            xmlelement.SetAttribute("Key", this.Key.ToString());
            xmlelement.SetAttribute("TagLength", this.TagLength.ToString());
            xmlelement.SetAttribute("Tag", this.Tag);
            xmlelement.SetAttribute("IsEnabled", this.IsEnabled.ToString());
            xmlelement.SetAttribute("Paint", this.Paint.ToString());
            xmlelement.SetAttribute("DigitalClip", this.DigitalClip.ToString());
            xmlelement.SetAttribute("DigitalClipEnabled", this.DigitalClipEnabled.ToString());
            xmlelement.SetAttribute("Sensitivity", this.Sensitivity.ToString());
            // The invariant culture keeps '.' as the decimal separator whatever the machine's
            // locale is, which matches the invariant parsing in the XmlNode constructor.
            xmlelement.SetAttribute("SensitivityFactor", this.SensitivityFactor.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // A null scale is written as "", and the reader turns "" back into null. For example,
            // {0.5, 1.25} is written as "0.5,1.25".
            xmlelement.SetAttribute("SensitivityScale", this.SensitivityScale == null ? string.Empty : string.Join(",", this.SensitivityScale.Select(f => f.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToArray()));
            xmlelement.SetAttribute("MaximumDelayInSamples", this.MaximumDelayInSamples.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Info must be non-null here. An empty list is written as "", which reads back as an
            // empty list.
            xmlelement.SetAttribute("Info", string.Join(",", this.Info.Select(f => f.ToString()).ToArray()));

            return xmlelement;
        }

        public CInputChannel(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "InputChannel")
                {
                    // This parser has no try/catch. A missing attribute or a value that does not
                    // convert throws out of the constructor, with some properties already
                    // assigned.
                    this.Key = Convert.ToByte(node.Attributes["Key"].Value);
                    this.TagLength = Convert.ToByte(node.Attributes["TagLength"].Value);
                    this.Tag = node.Attributes["Tag"].Value;
                    this.IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                    this.Paint = Convert.ToUInt32(node.Attributes["Paint"].Value);
                    this.DigitalClip = Convert.ToByte(node.Attributes["DigitalClip"].Value);
                    this.DigitalClipEnabled = Convert.ToByte(node.Attributes["DigitalClipEnabled"].Value);
                    this.Sensitivity = Convert.ToByte(node.Attributes["Sensitivity"].Value);
                    this.SensitivityFactor = Convert.ToSingle(node.Attributes["SensitivityFactor"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    // Any non-empty value is split on commas and each part is parsed as an
                    // invariant float. The empty-string check is what maps "" back to a null scale
                    // rather than an empty array.
                    this.SensitivityScale = node.Attributes["SensitivityScale"].Value == string.Empty ? null : node.Attributes["SensitivityScale"].Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToSingle(f, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    this.MaximumDelayInSamples = Convert.ToSingle(node.Attributes["MaximumDelayInSamples"].Value, System.Globalization.CultureInfo.InvariantCulture);
                    // RemoveEmptyEntries means "" gives an empty list and "1,,2" gives {1, 2}.
                    // Each entry must fit in a byte or Convert.ToByte throws.
                    this.Info = new List<byte>(node.Attributes["Info"].Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToByte(f)).ToArray());
                }
            }
        }
        //==========================================================================================================
        //================================= CONSTRUCTORS ===========================================================
        //==========================================================================================================
        public DataInterfaces.IData Clone()
        {
            // A new Info list is made here because the constructor stores the list it receives by
            // reference. The scale array needs no copy here, because the constructor copies it.
            return new CInputChannel(this.SourceRef, this.Key, this.TagLength, this.Tag, this.Paint, this.IsEnabled, this.DigitalClip, this.DigitalClipEnabled,
                                        this.SensitivityScale, this.SensitivityFactor, this.Sensitivity, this.MaximumDelayInSamples, this.Info == null ? null : new List<byte>(this.Info));
        }

        // Copy contructor
        public CInputChannel(byte sourceRef, byte key, byte tagLength, string tag, uint paint, byte isEnabled, byte digitalClip, byte digitalClipEnabled,
                                        float[] sensitivityScale, float sensitivityFactor, byte sensitivity, float maximumDelayInSamples, List<byte> info)
        {
            this.SourceRef = sourceRef;
            this.Key = key;
            // Backing fields are written directly, so construction raises no PropertyChanged
            // events.
            this.tagLength = tagLength;
            this.tag = tag;
            this.paint = paint;
            this.isEnabled = isEnabled;
            this.digitalClip = digitalClip;
            this.digitalClipEnabled = digitalClipEnabled;
            this.SensitivityFactor = sensitivityFactor;
            this.sensitivity = sensitivity;
            // The scale is copied element by element so the new channel does not share the
            // caller's array. A null scale stays null.
            if (sensitivityScale != null)
            {
                this.SensitivityScale = new float[sensitivityScale.Length];
                for (int i = 0; i < sensitivityScale.Length; i++)
                {
                    this.SensitivityScale[i] = sensitivityScale[i];
                }
            }
            else
            {
                this.SensitivityScale = null;
            }
            this.MaximumDelayInSamples = maximumDelayInSamples;

            // The list is stored as given, not copied, so the caller and this channel share it
            // unless the caller passes a fresh one, as Clone does.
            this.info = info;
        }
    }
}
