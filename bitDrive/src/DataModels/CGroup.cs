/*
 * Models a group of output channels with a tag, an enabled byte, volume limits, a current volume
 * and a list of output-channel reference bytes. The group reports changes through
 * INotifyPropertyChanged. It is written to and read from a "Group" XML element, with the
 * references as child elements. CopyFrom and CopyTo both first check IsCopyCompatible against the
 * destination's limits. They then copy only Tag, IsEnabled, Volume and the references, and raise
 * change events on the destination. Key, TagLength and the volume limits stay fixed after
 * construction, and Clone goes through the full constructor to copy all fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml;
using DataInterfaces;

namespace DataModels
{
    public class CGroup : IXmlSerializable, IData, IGroup, INotifyPropertyChanged, ICopyable, IDataCloneable
    {
        private byte tagLength;
        private byte isEnabled;
        private string tag;
        private byte volume;

        /// <summary>
        /// The list object is created by the constructors. Copy operations clear and refill it in
        /// place rather than replace it, so outside holders of the list see the new contents.
        /// </summary>
        public List<byte> GroupOutputChannelRefs { get; private set; }
        // XML properties
        public byte Key { get; private set; }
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
        /// The limits have private setters and are left out of CopyFrom and CopyTo. The destination
        /// therefore keeps its own range, which IsCopyCompatible checks against.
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
        /// The property name is filled in by CallerMemberName, so a call from the Volume setter
        /// raises PropertyChanged with "Volume". If the new value equals the old one, nothing is
        /// stored, no event is raised, and false is returned. For reference types, "equal" is the
        /// type's default equality, which for a List is reference identity.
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

        /// <summary>
        /// Uses the same comparison as SetField but only stores the value, without raising
        /// PropertyChanged.
        /// </summary>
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
            // The attribute names and the GroupOutputChannels child layout must match the ones
            // read by the XmlNode constructor.
            XmlElement xmlelement = document.CreateElement("Group");

            xmlelement.SetAttribute("Key", this.Key.ToString());
            xmlelement.SetAttribute("TagLength", this.TagLength.ToString());
            xmlelement.SetAttribute("Tag", this.Tag);
            xmlelement.SetAttribute("IsEnabled", this.IsEnabled.ToString());
            xmlelement.SetAttribute("MinimumVolume", this.MinimumVolume.ToString());
            xmlelement.SetAttribute("MaximumVolume", this.MaximumVolume.ToString());
            xmlelement.SetAttribute("Volume", this.Volume.ToString());

            XmlElement grouproutputchannels = document.CreateElement("GroupOutputChannels");
            // Each reference becomes its own GroupOutputChannel child, in list order. For example,
            // refs {2, 5} give two children with OutputChannelRef "2" and "5".
            for (int i = 0; i < this.GroupOutputChannelRefs.Count; i++)
            {
                XmlElement groupoutputchannel = document.CreateElement("GroupOutputChannel");
                groupoutputchannel.SetAttribute("OutputChannelRef", this.GroupOutputChannelRefs[i].ToString());
                grouproutputchannels.AppendChild(groupoutputchannel);
            }
            xmlelement.AppendChild(grouproutputchannels);

            return xmlelement;
        }

        /// <summary>
        /// A null node, or one not named "Group", leaves Tag and GroupOutputChannelRefs null and
        /// the bytes at 0.
        /// </summary>
        public CGroup(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "Group")
                {
                    try
                    {
                        this.Key = Convert.ToByte(node.Attributes["Key"].Value);
                        this.TagLength = Convert.ToByte(node.Attributes["TagLength"].Value);
                        this.Tag = node.Attributes["Tag"].Value;
                        this.IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                        this.MinimumVolume = Convert.ToByte(node.Attributes["MinimumVolume"].Value);
                        this.MaximumVolume = Convert.ToByte(node.Attributes["MaximumVolume"].Value);
                        this.Volume = Convert.ToByte(node.Attributes["Volume"].Value);

                        // If the child element is missing, this returns null and the loop below
                        // throws. That sends control to the catch, which resets the group.
                        XmlNode grouproutputchannels = node.SelectSingleNode("GroupOutputChannels");

                        this.GroupOutputChannelRefs = new List<byte>();
                        for (int i = 0; i < grouproutputchannels.ChildNodes.Count; i++)
                        {
                            this.GroupOutputChannelRefs.Add(Convert.ToByte(grouproutputchannels.ChildNodes[i].Attributes["OutputChannelRef"].Value));
                        }
                    }
                    catch
                    {
                        // The catch rebuilds every field and a fresh empty list, so a partly
                        // filled list or partly set attributes from the failed parse do not
                        // survive.
                        this.Key = 0;
                        this.TagLength = 0;
                        this.Tag = string.Empty;
                        this.IsEnabled = 0;
                        this.MinimumVolume = 0;
                        this.MaximumVolume = 0;
                        this.Volume = 0;

                        this.GroupOutputChannelRefs = new List<byte>();
                    }
                }
            }
        }


        public bool CopyFrom(ICopyable source)
        {
            // The check is made against this object as the destination, so the source's Volume
            // must fall within this group's own limits.
            if (!this.IsCopyCompatible(source, this))
            {
                return false;
            }
            else
            {
                // Setting through the properties raises PropertyChanged on this group for each
                // value that actually changes.
                this.Tag = ((CGroup)source).Tag;
                this.IsEnabled = ((CGroup)source).IsEnabled;
                this.Volume = ((CGroup)source).Volume;
                this.GroupOutputChannelRefs.Clear();
                this.GroupOutputChannelRefs.AddRange(((CGroup)source).GroupOutputChannelRefs);
            }
            return true;
        }

        public bool CopyTo(ICopyable destination)
        {
            // The destination performs the check itself, so the rule is the same as in CopyFrom
            // with the roles swapped.
            if (!destination.IsCopyCompatible(this, destination))
            {
                return false;
            }
            else
            {
                ((CGroup)destination).Tag = this.Tag;
                ((CGroup)destination).IsEnabled = this.IsEnabled;
                ((CGroup)destination).Volume = this.Volume;
                ((CGroup)destination).GroupOutputChannelRefs.Clear();
                ((CGroup)destination).GroupOutputChannelRefs.AddRange(this.GroupOutputChannelRefs);
            }
            return true;
        }

        public bool IsCopyCompatible(ICopyable sourceToCheck, ICopyable destinationToCheck)
        {
            if ((sourceToCheck == null) ||
                (destinationToCheck == null))
                return false;

            // Only exact runtime types match. A subclass instance and a base CGroup are not
            // copy-compatible.
            if (sourceToCheck.GetType() != destinationToCheck.GetType())
                return false;

            // The source volume must lie within the destination's own limits. The byte counts
            // attenuation (see VolumeHelper), so MaximumVolume is the smaller byte: limits 10..80
            // accept 10 and 80 but reject 5 and 90.
            if ((((CGroup)destinationToCheck).MaximumVolume > ((CGroup)sourceToCheck).Volume) ||
                (((CGroup)destinationToCheck).MinimumVolume < ((CGroup)sourceToCheck).Volume))
            {
                // After a failed XML parse both limits are 0, so such a destination accepts only a
                // source Volume of 0.
                return false;
            }

            return true;
        }


        //==========================================================================================
        // CONSTRUCTORS
        //==========================================================================================
        public DataInterfaces.IData Clone()
        {
            // Get output channels
            List<byte> groupOutputChannelRefs = new List<byte>();
            // A separate list is built here, and the constructor copies it again into the clone's
            // own list.
            groupOutputChannelRefs.AddRange(this.GroupOutputChannelRefs);
            return new CGroup(this.Key, this.TagLength, this.Tag, this.IsEnabled, this.MinimumVolume, this.MaximumVolume, this.Volume, groupOutputChannelRefs);
        }

        // Copy constructor
        public CGroup(byte key, byte tagLength, string tag, byte isEnabled, byte minimumVolume, byte maximumVolume, byte volume, List<byte> groupOutputChannelRefs)
        {
            this.Key = key;

            // The backing fields are assigned directly, so construction raises no PropertyChanged
            // events. A null groupOutputChannelRefs still results in an empty list, never null.
            this.tagLength = tagLength;
            this.tag = tag;
            this.isEnabled = isEnabled;
            this.MinimumVolume = minimumVolume;
            this.MaximumVolume = maximumVolume;
            this.volume = volume;

            this.GroupOutputChannelRefs = new List<byte>();
            if (groupOutputChannelRefs != null)
                this.GroupOutputChannelRefs.AddRange(groupOutputChannelRefs);
        }
    }
}
