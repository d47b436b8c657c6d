/*
 * Holds one audio device's state: identity strings, hardware and firmware details, the supported
 * sampling-frequency codes, volume limits, and the current volume, source and memory. It converts
 * that state to and from a "Device" XML element. The XML constructor reads each attribute in turn;
 * three attributes fall back to their own defaults, while any other failure resets every property
 * to an empty or zero value. CreateXmlModel writes every serialized property, and CreateXmlElement
 * leaves out the unique identifier, firmware version and link delay, so reading such an element
 * back gives those three their defaults. SamplingFrequency only accepts values found in
 * SamplingFrequencyMaskCollection, so that list must be set before the frequency.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Runtime.CompilerServices;

namespace DataModels
{
    public class CDevice : IXmlSerializable,
                           IData,
                           IDevice,
                           INotifyPropertyChanged,
                           IDataCloneable
    {
        /// <summary>
        /// Byte codes that GetSamplingFrequencyHz and GetSamplingFrequencyText translate; None and
        /// any code above 6 fall to their default branches.
        /// </summary>
        public enum SamplingFrequencies : byte
        {
            None = 0,
            _44_1kHz = 1,
            _48kHz = 2,
            _88_2kHz = 3,
            _96kHz = 4,
            _176_4kHz = 5,
            _192kHz = 6
        };

        public enum SampleSize : byte
        {
            None = 0,
            _16bit = 1,
            _24bit = 2,
            _32bit = 3
        };

        public enum AlarmType : byte
        {
            None = 0,
            DC = 1,
            OC = 2,
            TH = 3,
            OV = 4
        }
        /// <summary>
        /// Definição do valor correspondente a 0dB em volume.
        /// </summary>
        public const byte VOLUME_VALUE_0DB = 48;

        /// <summary>
        /// Valor tipicamente pre-definido no campoProduct
        /// </summary>
        public string ProductCode { get; private set; }

        /// <summary>
        /// Tamanho do texto identificador do dispositivo
        /// </summary>
        public byte TagLength { get; private set; }

        /// <summary>
        /// Texto identificador do dispositivo
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Versão do hardware
        /// </summary>
        public byte HardwareRevision { get; private set; }

        /// <summary>
        /// Identificador único do dispositivo
        /// </summary>
        public string UniqueDeviceIdentifier { get; private set; }

        /// <summary>
        /// Versão do FW do dispositivo
        /// </summary>
        public Version FirmwareVersion { get; private set; }

        /// <summary>
        /// Duração do Link entre 0 e 255 ms
        /// </summary>
        public static byte DEFAULT_DEVICELINKDELAYINMS = 50;
        /// <summary>
        /// Loaded from the DeviceLinkDelayInMs attribute; when that attribute is missing or not a
        /// valid byte, DEFAULT_DEVICELINKDELAYINMS (50) is used, and the full reset in the XML
        /// constructor also restores that default rather than 0.
        /// </summary>
        public byte DeviceLinkDelayInMs { get; private set; }

        /// <summary>
        /// Default Unique Device Identifier
        /// </summary>
        public static string DEFAULT_UNIQUE_DEVICE_IDENTIFIER = "00000000000000000000000000000000";

        /// <summary>
        /// Default Device Firmware Version
        /// </summary>
        public static string DEFAULT_VERSION = "0.0.0.0";

        /// <summary>
        /// Lista de frequências suportadas
        /// </summary>
        public byte[] SamplingFrequencyMaskCollection { get; private set; }

        /// <summary>
        /// Frequencia de amostragem
        /// </summary>
        private byte samplingFrequency = 0;
        /// <summary>
        /// A new value is stored only if it appears in SamplingFrequencyMaskCollection; otherwise
        /// the assignment is dropped silently and no event fires. For example, with the list {1, 2,
        /// 4}, setting 4 stores it and raises PropertyChanged, while setting 6 keeps the old value.
        /// </summary>
        public byte SamplingFrequency
        {
            get { return samplingFrequency; }
            set
            {
                // Contains here is the LINQ extension on the byte array, a linear scan of the
                // supported codes.
                if (SamplingFrequencyMaskCollection.Contains(value))
                {
                    SetField(ref samplingFrequency, value);
                }
            }
        }

        /// <summary>
        /// Volume Mínimo suportado
        /// </summary>
        public byte MinimumVolume { get; private set; }

        /// <summary>
        /// Volume Máximo suportado
        /// </summary>
        public byte MaximumVolume { get; private set; }

        /// <summary>
        /// Volume
        /// </summary>
        private byte volume = 0;
        public byte Volume
        {
            get { return volume; }
            set
            {
                SetField(ref volume, value);
            }
        }

        /// <summary>
        /// Fonte de som actualmente em uso
        /// </summary>
        private byte currentSource = 0;
        public byte CurrentSource
        {
            get { return currentSource; }
            set
            {
                SetField(ref currentSource, value);
            }
        }

        /// <summary>
        /// Memória de som actualmente em uso
        /// </summary>
        private byte currentMemory = 0;
        public byte CurrentMemory
        {
            get { return currentMemory; }
            set
            {
                SetField(ref currentMemory, value);
            }
        }

        /// <summary>
        /// Implementação do protocolo @see System.ComponentModel.INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// @see PropertyChangedEventHandler PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default, writes only when the values differ and
        /// then raises PropertyChanged. CallerMemberName fills in the calling property's name, so a
        /// setter needs no string. Returns whether the field changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return (false);
            field = value;
            OnPropertyChanged(propertyName);
            return (true);
        }

        /// <summary>
        /// Same comparison and write as SetField, but it raises no PropertyChanged, so listeners
        /// are not told of the change.
        /// </summary>
        protected bool SetFieldNoEvent<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return (false);
            field = value;
            return (true);
        }

        /// <summary>
        /// Writes the runtime settings under "Device"; unlike CreateXmlModel it has no
        /// UniqueDeviceIdentifier, FirmwareVersion or DeviceLinkDelayInMs attributes.
        /// </summary>
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement node = document.CreateElement("Device");

            node.SetAttribute(
                nameof(ProductCode),
                ProductCode);
            node.SetAttribute(
                nameof(TagLength),
                TagLength.ToString());
            node.SetAttribute(
                nameof(Tag),
                Tag);
            node.SetAttribute(
                nameof(HardwareRevision),
                HardwareRevision.ToString());
            // The frequency codes are joined with commas, so {1, 2, 4} becomes "1,2,4"; the XML
            // constructor splits on the same separator.
            node.SetAttribute(
                nameof(SamplingFrequencyMaskCollection),
                string.Join(",", SamplingFrequencyMaskCollection.Select(f => f.ToString())));
            node.SetAttribute(
                nameof(SamplingFrequency),
                SamplingFrequency.ToString());
            node.SetAttribute(
                nameof(MinimumVolume),
                MinimumVolume.ToString());
            node.SetAttribute(
                nameof(MaximumVolume),
                MaximumVolume.ToString());
            node.SetAttribute(
                nameof(Volume),
                Volume.ToString());
            node.SetAttribute(
                nameof(CurrentSource),
                CurrentSource.ToString());
            node.SetAttribute(
                nameof(CurrentMemory),
                CurrentMemory.ToString());

            return (node);
        }

        /// <summary>
        /// Writes every serialized property, including the identity and firmware attributes that
        /// CreateXmlElement omits, under the same element name, so the XML constructor reads both
        /// forms.
        /// </summary>
        public XmlElement CreateXmlModel(ref XmlDocument document)
        {
            XmlElement node = document.CreateElement("Device");

            node.SetAttribute(
                nameof(ProductCode),
                ProductCode);
            node.SetAttribute(
                nameof(TagLength),
                TagLength.ToString());
            node.SetAttribute(
                nameof(Tag),
                Tag);
            node.SetAttribute(
                nameof(HardwareRevision),
                HardwareRevision.ToString());
            node.SetAttribute(
                nameof(UniqueDeviceIdentifier),
                UniqueDeviceIdentifier);
            node.SetAttribute(
                nameof(FirmwareVersion),
                FirmwareVersion.ToString());
            node.SetAttribute(
                nameof(DeviceLinkDelayInMs),
                DeviceLinkDelayInMs.ToString());
            node.SetAttribute(
                nameof(SamplingFrequencyMaskCollection),
                string.Join(",", SamplingFrequencyMaskCollection.Select(f => f.ToString())));
            node.SetAttribute(
                nameof(SamplingFrequency),
                SamplingFrequency.ToString());
            node.SetAttribute(
                nameof(MinimumVolume),
                MinimumVolume.ToString());
            node.SetAttribute(
                nameof(MaximumVolume),
                MaximumVolume.ToString());
            node.SetAttribute(
                nameof(Volume),
                Volume.ToString());
            node.SetAttribute(
                nameof(CurrentSource),
                CurrentSource.ToString());
            node.SetAttribute(
                nameof(CurrentMemory),
                CurrentMemory.ToString());

            return (node);
        }

        /// <summary>
        /// Reads a "Device" element. A null node or any other element name leaves every property at
        /// its type default (null strings, null arrays, zero bytes), not the reset values of the
        /// catch block. A missing attribute makes .Value throw on the null returned by the
        /// Attributes indexer, and a non-numeric or out-of-range number such as "300" makes
        /// Convert.ToByte throw.
        /// </summary>
        public CDevice(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "Device")
                {
                    try
                    {
                        ProductCode = node.Attributes[nameof(ProductCode)].Value;
                        TagLength = Convert.ToByte(node.Attributes[nameof(TagLength)].Value);
                        Tag = node.Attributes[nameof(Tag)].Value;
                        HardwareRevision = Convert.ToByte(node.Attributes[nameof(HardwareRevision)].Value);

                        // This attribute, FirmwareVersion and DeviceLinkDelayInMs each have their
                        // own try, so an element written by CreateXmlElement, which lacks them,
                        // still loads with defaults instead of triggering the full reset.
                        try
                        {
                            UniqueDeviceIdentifier = node.Attributes[nameof(UniqueDeviceIdentifier)].Value;
                        }
                        catch
                        {
                            UniqueDeviceIdentifier = DEFAULT_UNIQUE_DEVICE_IDENTIFIER;
                        }

                        try
                        {
                            FirmwareVersion = new Version(node.Attributes[nameof(FirmwareVersion)].Value);
                        }
                        catch
                        {
                            FirmwareVersion = new Version(DEFAULT_VERSION);
                        }

                        try
                        {
                            DeviceLinkDelayInMs = Convert.ToByte(node.Attributes[nameof(DeviceLinkDelayInMs)].Value);
                        }
                        catch
                        {
                            DeviceLinkDelayInMs = DEFAULT_DEVICELINKDELAYINMS;
                        }

                        // Must be assigned before SamplingFrequency, because that setter checks
                        // membership in this list. RemoveEmptyEntries turns an empty attribute
                        // into an empty array and ignores stray commas, as in "1,,2".
                        SamplingFrequencyMaskCollection =
                        node.Attributes[nameof(SamplingFrequencyMaskCollection)].Value
                        .Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(f => Convert.ToByte(f)).ToArray();
                        // Goes through the setter, so a stored code that is not in the list just
                        // parsed is dropped and SamplingFrequency stays 0.
                        SamplingFrequency = Convert.ToByte(node.Attributes[nameof(SamplingFrequency)].Value);
                        MinimumVolume = Convert.ToByte(node.Attributes[nameof(MinimumVolume)].Value);
                        MaximumVolume = Convert.ToByte(node.Attributes[nameof(MaximumVolume)].Value);
                        // These setters raise PropertyChanged, but no handler can be attached yet
                        // while the constructor runs.
                        Volume = Convert.ToByte(node.Attributes[nameof(Volume)].Value);
                        CurrentSource = Convert.ToByte(node.Attributes[nameof(CurrentSource)].Value);
                        CurrentMemory = Convert.ToByte(node.Attributes[nameof(CurrentMemory)].Value);

                    }
                    catch
                    {
                        // Any failure above, even after some properties were already set, replaces
                        // the values with empty strings, an empty frequency list and zeros; the
                        // link delay gets its default rather than 0.
                        ProductCode = string.Empty;
                        TagLength = 0;
                        Tag = string.Empty;
                        HardwareRevision = 0;
                        UniqueDeviceIdentifier = string.Empty;
                        FirmwareVersion = new Version();
                        DeviceLinkDelayInMs = DEFAULT_DEVICELINKDELAYINMS;
                        SamplingFrequencyMaskCollection = new byte[] { };
                        SamplingFrequency = 0;
                        MinimumVolume = 0;
                        MaximumVolume = 0;
                        Volume = 0;
                        CurrentSource = 0;
                        CurrentMemory = 0;
                    }
                }
            }
        }


        /// <summary>
        /// Goes through the full constructor, which copies the frequency list into a fresh array,
        /// so the clone and the original do not share it; the strings and the Version are immutable
        /// and are shared.
        /// </summary>
        public IData Clone()
        {
            return (new CDevice(ProductCode, TagLength, Tag, HardwareRevision, UniqueDeviceIdentifier, FirmwareVersion, DeviceLinkDelayInMs,
                SamplingFrequencyMaskCollection, SamplingFrequency, MinimumVolume, MaximumVolume, Volume, CurrentSource, CurrentMemory));
        }


        /// <summary>
        /// The frequency, volume, source and memory go straight into their backing fields. This
        /// skips the frequency-list check (the list is only assigned below) and raises no change
        /// events.
        /// </summary>
        public CDevice(string productCode, byte tagLength, string tag, byte hardwareRevision, string uniqueDeviceIdentifier, 
            Version firmwareVersion, byte deviceLinkDelayInMs,
            byte[] samplingFrequencyMaskCollection, byte samplingFrequency, byte minimumVolume, byte maximumVolume, byte volume,
            byte currentSource, byte currentMemory)
        {
            ProductCode = productCode;
            TagLength = tagLength;
            Tag = tag;
            HardwareRevision = hardwareRevision;
            UniqueDeviceIdentifier = uniqueDeviceIdentifier;
            FirmwareVersion = firmwareVersion;
            DeviceLinkDelayInMs = deviceLinkDelayInMs;
            this.samplingFrequency = samplingFrequency;
            MinimumVolume = minimumVolume;
            MaximumVolume = maximumVolume;
            this.volume = volume;
            this.currentSource = currentSource;
            this.currentMemory = currentMemory;

            // A null list stays null; otherwise the elements are copied one by one, so the
            // caller's array is not shared.
            if (samplingFrequencyMaskCollection == null) SamplingFrequencyMaskCollection = null;
            else
            {
                SamplingFrequencyMaskCollection = new byte[samplingFrequencyMaskCollection.Length];
                for (int index = 0; index < samplingFrequencyMaskCollection.Length; ++index)
                {
                    SamplingFrequencyMaskCollection[index] = samplingFrequencyMaskCollection[index];
                }
            }
        }
        /// <summary>
        /// static method used to otain the SamplingFrequency value in Hz
        /// </summary>
        public static float GetSamplingFrequencyHz(byte value)
        {
            // Maps a frequency code to its rate in Hz, for example 4 gives 96000; None and unknown
            // codes give -1.
            switch (value)
            {
                case (byte)SamplingFrequencies._44_1kHz:
                    return 44100;
                case (byte)SamplingFrequencies._48kHz:
                    return 48000;
                case (byte)SamplingFrequencies._88_2kHz:
                    return 88200;
                case (byte)SamplingFrequencies._96kHz:
                    return 96000;
                case (byte)SamplingFrequencies._176_4kHz:
                    return 176400;
                case (byte)SamplingFrequencies._192kHz:
                    return 192000;
                default:
                    return -1;
            }
        }


        /// <summary>
        /// Display text for the same codes; None and unknown codes give an empty string.
        /// </summary>
        public static string GetSamplingFrequencyText(byte value)
        {
            switch (value)
            {
                case (byte)SamplingFrequencies._44_1kHz:
                    return "44.1 kHz";
                case (byte)SamplingFrequencies._48kHz:
                    return "48 kHz";
                case (byte)SamplingFrequencies._88_2kHz:
                    return "88.2 kHz";
                case (byte)SamplingFrequencies._96kHz:
                    return "96 kHz";
                case (byte)SamplingFrequencies._176_4kHz:
                    return "176.4 kHz";
                case (byte)SamplingFrequencies._192kHz:
                    return "192 kHz";
                default:
                    return "";
            }
        }

    }

}
