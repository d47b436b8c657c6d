using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    /// <summary>
    /// One output channel, keyed by Key, with its volume limits, clip, mute, solo, bridge and delay
    /// settings stored as raw bytes and written back unchanged.
    /// </summary>
    public class COutputChannel : IXmlSerializable, IData, IOutputChannel, INotifyPropertyChanged, IDataCloneable
    {
        public byte Key { get; private set; }   // primary key

        public const byte BRIDGE_NOT_AVAILABLE = 0;
        /// <summary>
        /// Shares the value 0 with BRIDGE_NOT_AVAILABLE, so a stored 0 reads as either.
        /// </summary>
        public const byte BRIDGE_OFF = 0;
        public const byte BRIDGE_ON = 1;
        public const byte BRIDGE_ON_SLAVE  = 2;

        /// <summary>
        /// Enable states; the two "always" values sit at the top of the byte range, away from 0 and
        /// 1.
        /// </summary>
        public const byte OUTPUTCHANNEL_ALWAYS_ENABLED = 255;
        public const byte OUTPUTCHANNEL_ALWAYS_DISABLED = 254;
        public const byte OUTPUTCHANNEL_ENABLED = 1;
        public const byte OUTPUTCHANNEL_DISABLED = 0;

        public const uint OUTPUTCHANNEL_PAINT_NOT_DEFINED = 0U;

        /// <summary>
        /// Values the crossover panel gives CCrossover.InvertPhase for this channel.
        /// </summary>
        public const byte INVERT_PHASE_DEACTIVATED = 0;
        public const byte INVERT_PHASE_ACTIVATED = 1;

        private byte tagLength;
        public byte TagLength { get => tagLength; private set => SetField(ref tagLength, value); }     // size of the output channel name in bytes, must be max 14 bytes

        private string tag;
        public string Tag { get => tag; set => SetField(ref tag, value); }

        private uint paint;
        public uint Paint { get => paint; set => SetField(ref paint, value); }     // output channel color default location depends on the channel exact class

        public byte MinimumVolume { get; private set; }     // minium value in dBs * 2, by default if omitted = MASTER_VOLUME_MIN_dBs * 2, from 0x00 = MINIMUM_dBs * 2 to 0xFE = MAXIMUM_dBs * 2, 0xFF reserved

        public byte MaximumVolume { get; private set; } // maximum value in dBs *2, by default if omitted = MASTER_VOLUME_MAX_dBs * 2, from 0x00 = MINIMUM_dBs * 2 to 0xFE = MAXIMUM_dBs * 2, 0xFF reserved    

        private byte digitalClip;
        public byte DigitalClip { get => digitalClip; set => SetField(ref digitalClip, value); }     // emulate digital clip threshold dBFs * 2, by default, if not provided = 0dBFs * 2, from 0x00 = -128dBFs * 2 to 0xFE = 127.5dBFs * 2, 0xFF reserved

        private byte digitalClipEnabled;
        public byte DigitalClipEnabled { get => digitalClipEnabled; private set => SetField(ref digitalClipEnabled, value); }     // 0x00 clip disabled, 0x01 clip always enabled, 0xFD emulate clip enabled, 0xFF reserved

        private byte mute;
        public byte Mute { get => mute; set => SetField(ref mute, value); }   // 0x00 un-mute, 0x01 mute, 0xFF reserved

        private byte solo;
        public byte Solo { get => solo; set => SetField(ref solo, value); }   // 0x00 solo disabled, 0x01 solo disabled always, 0xFE solo enabled, 0xFF reserved

        public byte BridgeConfiguration { get; private set; }   // 0x01 bridge on only internal, 0x02 bridge on both internal and external, by default, if not provided = 0x01

        private byte bridge;
        public byte Bridge { get => bridge; set => SetField(ref bridge, value); }       // 0x00 Off, 0x01 On, 0xFF reserved

        /// <summary>
        /// A float holds every integer exactly only up to 2^24 (16777216); larger sample counts
        /// round to a nearby representable value.
        /// </summary>
        public float MaximumDelayInSamples { get; private set; }       // maximum delay in samples * 1000, from 0,000 to 2^32-0.001

        private List<byte> info;
        /// <summary>
        /// SetField compares list references, so adding or removing items in place raises no
        /// notification; only assigning a new list does.
        /// </summary>
        public List<byte> Info { get => info; set => SetField(ref info, value); }        // meta info, not mandatory, 0 - byte 255 string f.ex. serial number

        private byte isEnabled;
        public byte IsEnabled { get => isEnabled; set => SetField(ref isEnabled, value); }   // always enabled, or enabled, or disabled, or always disabled, ON, OFF, 0xFF, 0xFD, 0xFE, 0xFF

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
      
        /// <summary>
        /// Writes every field as a flat attribute; Info becomes comma-separated decimal bytes and
        /// must not be null.
        /// </summary>
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement outChannelElement = document.CreateElement("OutputChannel");
            outChannelElement.SetAttribute("Key", Key.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("TagLength", TagLength.ToString());  // mandatory attribute
            outChannelElement.SetAttribute("Tag", Tag);  // mandatory attribute
            outChannelElement.SetAttribute("IsEnabled", IsEnabled.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("Paint", Paint.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("DigitalClip", DigitalClip.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("DigitalClipEnabled", DigitalClipEnabled.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("MinimumVolume", MinimumVolume.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("MaximumVolume", MaximumVolume.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("Mute", Mute.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("Solo", Solo.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("BridgeConfiguration", BridgeConfiguration.ToString()); // mandatory attribute
            outChannelElement.SetAttribute("Bridge", Bridge.ToString()); // mandatory attribute
            // InvariantCulture writes "12.5" rather than "12,5", matching the invariant parse on
            // load on any machine locale.
            outChannelElement.SetAttribute("MaximumDelayInSamples", MaximumDelayInSamples.ToString(CultureInfo.InvariantCulture)); // mandatory attribute
            outChannelElement.SetAttribute("Info", string.Join(",", Info.Select(f => f.ToString()))); // mandatory byte array attribute

            return outChannelElement;
        }

        /// <summary>
        /// Any missing attribute or bad number resets the whole channel to defaults, including
        /// fields already parsed. A node with another name leaves Tag and Info null.
        /// </summary>
        public COutputChannel(XmlNode node)
        {
            if (node != null && node.Name == "OutputChannel")
            {
                try
                {
                    Key = Convert.ToByte(node.Attributes["Key"].Value);

                    TagLength = Convert.ToByte(node.Attributes["TagLength"].Value);
                    Tag = node.Attributes["Tag"].Value;
                    IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                    Paint = Convert.ToUInt32(node.Attributes["Paint"].Value);
                    DigitalClip = Convert.ToByte(node.Attributes["DigitalClip"].Value);
                    DigitalClipEnabled = Convert.ToByte(node.Attributes["DigitalClipEnabled"].Value);
                    MinimumVolume = Convert.ToByte(node.Attributes["MinimumVolume"].Value);
                    MaximumVolume = Convert.ToByte(node.Attributes["MaximumVolume"].Value);
                    Mute = Convert.ToByte(node.Attributes["Mute"].Value);
                    Solo = Convert.ToByte(node.Attributes["Solo"].Value);
                    BridgeConfiguration = Convert.ToByte(node.Attributes["BridgeConfiguration"].Value);
                    Bridge = Convert.ToByte(node.Attributes["Bridge"].Value);
                    MaximumDelayInSamples = Convert.ToSingle(node.Attributes["MaximumDelayInSamples"].Value, CultureInfo.InvariantCulture);
                    // Empty entries are dropped, so an empty attribute gives an empty list.
                    Info = new List<byte>(node.Attributes["Info"].Value.Split(new string[] { "," }, System.StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToByte(f)).ToArray());
                }
                catch
                {
                    Key = 0;
                    TagLength = 0;
                    Tag = string.Empty;
                    IsEnabled = OUTPUTCHANNEL_DISABLED;
                    Paint = 0;
                    DigitalClip = 0;
                    DigitalClipEnabled = 0;
                    MinimumVolume = 0;
                    MaximumVolume = 0;
                    Mute = 0;
                    Solo = 0;
                    BridgeConfiguration = BRIDGE_NOT_AVAILABLE;
                    Bridge = BRIDGE_OFF;
                    MaximumDelayInSamples = 0;
                    Info = new List<byte>();
                }
            }
        }

        /// <summary>
        /// Goes through the full constructor, which gives the clone its own Info list.
        /// </summary>
        public IData Clone()
        {
            return new COutputChannel(Key, TagLength, Tag, Paint, MinimumVolume, MaximumVolume, Mute, Solo, DigitalClip, DigitalClipEnabled, BridgeConfiguration, Bridge, MaximumDelayInSamples, Info, IsEnabled);
        }

        /// <summary>
        /// Writes backing fields directly, so no PropertyChanged is raised. info must not be null,
        /// because the List&lt;byte&gt; copy constructor throws on null.
        /// </summary>
        public COutputChannel(byte key, byte tagLength, string tag, uint paint, byte minimumVolume, byte maximumVolume, byte mute, byte solo, byte digitalClip, byte digitalClipEnabled, byte bridgeConfiguration, byte bridge, float maximumDelayInSamples, List<byte> info, byte isEnabled)
        {
            Key = key;
            this.tagLength = tagLength;
            this.tag = tag;
            this.paint = paint;
            MinimumVolume = minimumVolume;
            MaximumVolume = maximumVolume;
            this.mute = mute;
            this.solo = solo;
            this.digitalClip = digitalClip;
            this.digitalClipEnabled = digitalClipEnabled;
            BridgeConfiguration = bridgeConfiguration;
            this.bridge = bridge;
            MaximumDelayInSamples = maximumDelayInSamples;
            this.info = new List<byte>(info);
            this.isEnabled = isEnabled;
        }
    }
}
