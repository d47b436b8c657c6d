/*
 * Holds one listening zone and moves it to and from XML, as a Zone element with attributes and one
 * ZoneOutputChannel child per output channel key. Tag, IsEnabled and Volume raise PropertyChanged
 * through SetField only when their value really changes. The XML constructor reads everything or,
 * on any failure, resets to zeros and an empty list, while the copy constructor and Clone fill
 * backing fields directly and give each zone its own list of refs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using DataInterfaces;

namespace DataModels
{
    /// <summary>
    /// Listening zone: tag, enable flag, volume with its limits, and the keys of its output
    /// channels. The zone twin of CGroup; Key, TagLength and the limits are fixed after
    /// construction.
    /// </summary>
    public class CZone : IXmlSerializable, IData, IZone, INotifyPropertyChanged, IDataCloneable
    {
        private byte tagLength;
        private byte isEnabled;
        private string tag;
        private byte volume;

        /// <summary>
        /// Keys of the output channels in the zone, written and read back in list order; it stays
        /// null only when the XML constructor got a null node or one not named Zone.
        /// </summary>
        public List<byte> ZoneOutputChannelRefs { get; private set; }
        // XML properties
        public byte Key { get; private set; }
        /// <summary>
        /// The setter is private, so only construction sets it; the XML constructor goes through
        /// SetField, but no handler can be attached before the constructor returns, so no event
        /// reaches anyone.
        /// </summary>
        public byte TagLength
        {
            get { return tagLength; }
            private set { this.SetField(ref this.tagLength, value); }
        }
        public string Tag
        {
            get { return tag; }
            set { this.SetField(ref this.tag, value); }
        }
        public byte IsEnabled
        {
            get { return isEnabled; }
            set { this.SetField(ref this.isEnabled, value); }
        }
        /// <summary>
        /// Auto-properties with no change notification: the volume limits stay as construction set
        /// them.
        /// </summary>
        public byte MinimumVolume { get; private set; }
        public byte MaximumVolume { get; private set; }
        public byte Volume
        {
            get { return this.volume; }
            set { this.SetField(ref this.volume, value); }
        }

        // Delegate for name change notifications
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value is unchanged under the type's default
        /// equality, which for strings compares text; the compiler fills propertyName with the
        /// calling property, so setting Tag from "A" to "B" raises "Tag", and setting "B" again
        /// returns false.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        //==========================================================================================================
        //=================================== XML METHODS ==========================================================
        //==========================================================================================================
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement xmlelement = document.CreateElement("Zone");

            xmlelement.SetAttribute("Key", this.Key.ToString());
            xmlelement.SetAttribute("TagLength", this.TagLength.ToString());
            xmlelement.SetAttribute("Tag", this.Tag);
            xmlelement.SetAttribute("IsEnabled", this.IsEnabled.ToString());
            xmlelement.SetAttribute("MinimumVolume", this.MinimumVolume.ToString());
            xmlelement.SetAttribute("MaximumVolume", this.MaximumVolume.ToString());
            xmlelement.SetAttribute("Volume", this.Volume.ToString());

            // The container is written even when the list is empty, and the XML constructor needs
            // it: without it SelectSingleNode returns null, the loop throws and the whole zone is
            // reset.
            XmlElement zoneoutputchannels = document.CreateElement("ZoneOutputChannels");
            for (int i = 0; i < this.ZoneOutputChannelRefs.Count; i++)
            {
                XmlElement zoneoutputchannel = document.CreateElement("ZoneOutputChannel");
                zoneoutputchannel.SetAttribute("OutputChannelRef", this.ZoneOutputChannelRefs[i].ToString());
                zoneoutputchannels.AppendChild(zoneoutputchannel);
            }
            xmlelement.AppendChild(zoneoutputchannels);

            return xmlelement;
        }

        public CZone(XmlNode node)
        {
            // A null node, or one of another name, leaves every property at its default.
            if (node != null)
            {
                if (node.Name == "Zone")
                {
                    try
                    {
                        // A missing attribute throws on .Value, and a value that is not a whole
                        // number from 0 to 255 makes Convert.ToByte throw; every such case lands
                        // in the catch below.
                        this.Key = Convert.ToByte(node.Attributes["Key"].Value);
                        this.TagLength = Convert.ToByte(node.Attributes["TagLength"].Value);
                        this.Tag = node.Attributes["Tag"].Value;
                        this.IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                        this.MinimumVolume = Convert.ToByte(node.Attributes["MinimumVolume"].Value);
                        this.MaximumVolume = Convert.ToByte(node.Attributes["MaximumVolume"].Value);
                        this.Volume = Convert.ToByte(node.Attributes["Volume"].Value);

                        XmlNode zoneoutputchannels = node.SelectSingleNode("ZoneOutputChannels");

                        this.ZoneOutputChannelRefs = new List<byte>();
                        for (int i = 0; i < zoneoutputchannels.ChildNodes.Count; i++)
                        {
                            // Every child node must carry OutputChannelRef; one that doesn't
                            // throws, and the catch drops the refs already read.
                            this.ZoneOutputChannelRefs.Add(Convert.ToByte(zoneoutputchannels.ChildNodes[i].Attributes["OutputChannelRef"].Value));
                        }
                    }
                    catch
                    {
                        // All or nothing: a Volume of "300" overflows a byte, and Key, Tag and the
                        // rest, though already read, are set back to zero or empty.
                        this.Key = 0;
                        this.TagLength = 0;
                        this.Tag = string.Empty;
                        this.IsEnabled = 0;
                        this.MinimumVolume = 0;
                        this.MaximumVolume = 0;
                        this.Volume = 0;

                        this.ZoneOutputChannelRefs = new List<byte>();
                    }
                }
            }
        }

        //==========================================================================================
        // CONSTRUCTORS
        //==========================================================================================
        public DataInterfaces.IData Clone()
        {
            // The clone has its own refs list and its own, empty PropertyChanged, so handlers on
            // this zone do not follow the copy.
            return new CZone(this.Key, this.TagLength, this.Tag, this.IsEnabled, this.MinimumVolume, this.MaximumVolume, this.Volume, this.ZoneOutputChannelRefs);
        }

        // Copy constructor
        public CZone(byte key, byte tagLength, string tag, byte isEnabled, byte minimumVolume, byte maximumVolume, byte volume, List<byte> zoneOutputChannelRefs)
        {
            // Backing fields are assigned directly, so construction raises no PropertyChanged. The
            // refs are copied into a list of the zone's own; null gives an empty list.
            this.Key = key;

            this.tagLength = tagLength;
            this.tag = tag;
            this.isEnabled = isEnabled;
            this.MinimumVolume = minimumVolume;
            this.MaximumVolume = maximumVolume;
            this.volume = volume;

            this.ZoneOutputChannelRefs = new List<byte>();
            if (zoneOutputChannelRefs != null)
                this.ZoneOutputChannelRefs.AddRange(zoneOutputChannelRefs);
        }
    }
}
