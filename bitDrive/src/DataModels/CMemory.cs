/*
 * Describes one memory entry: a key, a tag with its length byte, an enable byte, a list of source
 * reference bytes and an array of zone listening points. CreateXmlElement writes a "Memory"
 * element with Key, TagLength, Tag and IsEnabled attributes plus MemorySources and MemoryZones
 * child lists, and the XmlNode constructor reads the same layout back. Tag, TagLength and
 * IsEnabled raise PropertyChanged through SetField, while Key and both collections are set only at
 * construction. Copy operations are gated on IsEnabled, and Clone builds a copy that shares
 * neither collection with its source.
 */
using DataInterfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;

namespace DataModels
{
    public class CMemory : IXmlSerializable, IData, IMemory, INotifyPropertyChanged,
                           ICopyable, IDataCloneable
    {
        #region - Constants -
        // Memory always enabled / always disabled
        public const byte MEMORY_ALWAYS_ENABLED = 0xff;
        /// <summary>
        /// Together with MEMORY_DISABLED, this value makes a memory fail IsCopyCompatible on either
        /// side; MEMORY_ENABLED and MEMORY_ALWAYS_ENABLED both pass.
        /// </summary>
        public const byte MEMORY_ALWAYS_DISABLED = 0xfe;

        // Memory enabled
        public const byte MEMORY_ENABLED = 0x01;

        // Memory disabled
        public const byte MEMORY_DISABLED = 0x00;
        #endregion

        #region - Attributes & Properties -
        public byte Key
        {
            get;
            private set;
        }

        private byte tagLength;
        public byte TagLength
        {
            get => tagLength;
            // TagLength is stored as its own attribute and is not derived from Tag anywhere in
            // this class.
            private set => SetField(ref tagLength, value);
        }

        private string tag;
        public string Tag
        {
            get => tag;
            set => SetField(ref tag, value);
        }

        private byte isEnabled;
        public byte IsEnabled
        {
            get => isEnabled;
            set => SetField(ref isEnabled, value);
        }

        public List<byte> MemorySourceRefs
        {
            get;
            private set;
        }

        public uint[] MemoryZoneListeningPoint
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
            XmlElement xmlElementMemory = document.CreateElement("Memory");
            xmlElementMemory.SetAttribute("Key", Key.ToString());
            xmlElementMemory.SetAttribute("TagLength", TagLength.ToString());
            xmlElementMemory.SetAttribute("Tag", Tag);
            xmlElementMemory.SetAttribute(nameof(IsEnabled), IsEnabled.ToString());

            XmlElement xmlSourcesReferences = document.CreateElement("MemorySources");
            // Each source reference becomes a MemorySource child, so refs {2, 5} give two children
            // with MemorySourceRef="2" and "5"; an empty list still writes an empty MemorySources
            // element.
            for (int i = 0; i < MemorySourceRefs.Count; i++)
            {
                XmlElement xmlElementMemorySourceReference = document.CreateElement("MemorySource");
                xmlElementMemorySourceReference.SetAttribute("MemorySourceRef", MemorySourceRefs[i].ToString());
                xmlSourcesReferences.AppendChild(xmlElementMemorySourceReference);
            }
            xmlElementMemory.AppendChild(xmlSourcesReferences);

            XmlElement xmlZones = document.CreateElement("MemoryZones");
            // Zones are written one MemoryZone child per array entry, in array order, so the
            // reader can size its array from the child count.
            for (int i = 0; i < MemoryZoneListeningPoint.Length; i++)
            {
                XmlElement xmlElementMemoryZone = document.CreateElement("MemoryZone");
                xmlElementMemoryZone.SetAttribute(nameof(MemoryZoneListeningPoint), MemoryZoneListeningPoint[i].ToString());
                xmlZones.AppendChild(xmlElementMemoryZone);
            }
            xmlElementMemory.AppendChild(xmlZones);

            return xmlElementMemory;
        }

        public CMemory(XmlNode node)
        {
            // A null node, or one not named "Memory", throws nothing and leaves every property at
            // its default, including null collections.
            if (node != null && node.Name == "Memory")
            {
                try
                {
                    Key = Convert.ToByte(node.Attributes["Key"].Value);
                    TagLength = Convert.ToByte(node.Attributes["TagLength"].Value);
                    Tag = node.Attributes["Tag"].Value;
                    IsEnabled = Convert.ToByte(node.Attributes[nameof(IsEnabled)].Value);

                    XmlNode xmlSourcesReference = node.SelectSingleNode("MemorySources");
                    MemorySourceRefs = new List<byte>();
                    // Every child node of MemorySources is read as a MemorySource; a missing
                    // MemorySources element or a child without the attribute throws and drops into
                    // the fallback below.
                    for (int i = 0; i < xmlSourcesReference.ChildNodes.Count; i++)
                    {
                        MemorySourceRefs.Add(
                            Convert.ToByte(xmlSourcesReference.ChildNodes[i].Attributes["MemorySourceRef"].Value));
                    }

                    XmlNode xmlZones = node.SelectSingleNode("MemoryZones");
                    // The array length comes from the child count, so three MemoryZone children
                    // give a three-entry array filled in document order; non-numeric text or a
                    // value above uint.MaxValue throws.
                    MemoryZoneListeningPoint = new uint[xmlZones.ChildNodes.Count];
                    for (int i = 0; i < xmlZones.ChildNodes.Count; i++)
                    {
                        MemoryZoneListeningPoint[i] =
                            Convert.ToUInt32(xmlZones.ChildNodes[i].Attributes[nameof(MemoryZoneListeningPoint)].Value);
                    }
                }
                catch
                {
                    // Any failure discards everything read so far and leaves an empty, disabled
                    // memory with non-null empty collections, which IsCopyCompatible then rejects.
                    Key = 0;
                    TagLength = 0;
                    Tag = string.Empty;
                    IsEnabled = MEMORY_DISABLED;
                    MemorySourceRefs = new List<byte>();
                    MemoryZoneListeningPoint = new uint[0];
                }
            }
        }

        #endregion

        #region - ICopyable -
        public bool CopyFrom(ICopyable sourceMemory)
        {
            if (!IsCopyCompatible(sourceMemory, this)) return false;

            return true;
        }

        public bool CopyTo(ICopyable destinationMemory)
        {
            // Compatibility is judged by the destination's IsCopyCompatible with this memory as
            // source; a null destination throws here instead of returning false.
            if (!destinationMemory.IsCopyCompatible(this, destinationMemory)) return false;

            return true;
        }

        public bool IsCopyCompatible(ICopyable sourceMemoryToCheck, ICopyable destinationMemoryToCheck)
        {
            if (sourceMemoryToCheck == null || destinationMemoryToCheck == null) return false;
            if (sourceMemoryToCheck.GetType() != destinationMemoryToCheck.GetType()) return false;

            // Check memory not enabled
            if (((CMemory)sourceMemoryToCheck).IsEnabled == MEMORY_ALWAYS_DISABLED ||
                ((CMemory)sourceMemoryToCheck).IsEnabled == MEMORY_DISABLED) return false;
            // The destination is held to the same rule, so a copy needs both sides at a value
            // other than 0x00 and 0xfe, such as MEMORY_ENABLED or MEMORY_ALWAYS_ENABLED.
            if (((CMemory)destinationMemoryToCheck).IsEnabled == MEMORY_ALWAYS_DISABLED ||
                ((CMemory)destinationMemoryToCheck).IsEnabled == MEMORY_DISABLED) return false;

            return true;
        }
        #endregion // - ICopyable -

        #region - IDataCloneable -
        public IData Clone()
        {
            List<byte> memorySourceRefs = new List<byte>();
            // The source list is copied here and again by the constructor, which also copies the
            // zone array element by element, so the clone can be edited without touching this
            // memory.
            memorySourceRefs.AddRange(this.MemorySourceRefs);
            return new CMemory(Key, TagLength, Tag, IsEnabled, memorySourceRefs, MemoryZoneListeningPoint);
        }

        public CMemory(byte key, byte tagLength, string tag, byte isEnabled, List<byte> memorySourceRefs, uint[] memoryZoneListeningPoint)
        {
            Key = key;
            // Backing fields are assigned directly, so construction raises no PropertyChanged.
            this.tagLength = tagLength;
            this.tag = tag;
            this.isEnabled = isEnabled;

            MemorySourceRefs = new List<byte>();
            // A null list becomes an empty one, while a null zone array stays null and ends
            // construction early.
            if (memorySourceRefs != null)
            {
                MemorySourceRefs.AddRange(memorySourceRefs);
            }

            if (memoryZoneListeningPoint == null)
            {
                MemoryZoneListeningPoint = null;
                return;
            }

            MemoryZoneListeningPoint = new uint[memoryZoneListeningPoint.Length];
            for (int i = 0; i < memoryZoneListeningPoint.Length; i++)
            {
                MemoryZoneListeningPoint[i] = memoryZoneListeningPoint[i];
            }
        }
        #endregion

    }
}
