/*
 * Holds default volume state: a main volume, the current source and memory, a user-tuning enable
 * byte, and per-group and per-zone volume byte arrays. It can be built empty, from explicit
 * values, or from a "FeatureVolatileDefault" XML element. CreateXmlElement writes it back in the
 * same format, with each array as a comma-separated list of decimal bytes. The explicit-value
 * constructor copies both arrays. Clone relies on that copying, so a clone owns its arrays. Every
 * property setter goes through the inherited SetField.
 */
using System;
using System.Linq;
using System.Xml;

namespace DataModels
{
    public class CFeatureVolatileDefault : CFeature, DataInterfaces.IFeatureVolatileDefault
    {
        private byte mainVolume;
        private byte currentSource;
        private byte currentMemory;
        private byte userTuningEnable;

        private byte[] groupsVolume;
        private byte[] zonesVolume;
        //==========================================================================================================
        //================================= INTERFACE DEFINED PROPERTY OVERRIDES ===================================
        //==========================================================================================================
        public byte MainVolume { get { return this.mainVolume; } set { this.SetField(ref this.mainVolume, value); } }
        public byte CurrentSource { get { return this.currentSource; } set { this.SetField(ref this.currentSource, value); } }
        public byte CurrentMemory { get { return this.currentMemory; } set { this.SetField(ref this.currentMemory, value); } }
        /// <summary>
        /// Since these are arrays, SetField sees a new array with equal contents as a different
        /// value whenever it compares by reference.
        /// </summary>
        public byte[] GroupsVolume { get { return this.groupsVolume; } set { this.SetField(ref this.groupsVolume, value); } }
        public byte[] ZonesVolume { get { return this.zonesVolume; } set { this.SetField(ref this.zonesVolume, value); } }

        public byte UserTuningEnable { get { return this.userTuningEnable; } set { this.SetField(ref this.userTuningEnable, value); } }

        //==========================================================================================================
        //=================================== XML METHODS ==========================================================
        //==========================================================================================================
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement xmlelement = document.CreateElement("FeatureVolatileDefault");

            xmlelement.SetAttribute("Key", this.Key.ToString());
            xmlelement.SetAttribute("MainVolume", this.MainVolume.ToString());
            xmlelement.SetAttribute("CurrentSource", this.CurrentSource.ToString());
            xmlelement.SetAttribute("CurrentMemory", this.CurrentMemory.ToString());
            // For example, GroupsVolume {10, 20, 30} becomes "10,20,30", and an empty array
            // becomes "". Both arrays must be non-null here, because Select is called on them
            // directly.
            xmlelement.SetAttribute("GroupsVolume", string.Join(",", this.GroupsVolume.Select(f => f.ToString()).ToArray()));
            xmlelement.SetAttribute("ZonesVolume", string.Join(",", this.ZonesVolume.Select(f => f.ToString()).ToArray()));
            xmlelement.SetAttribute("UserTuningEnable", this.UserTuningEnable.ToString());

            return xmlelement;
        }

        /// <summary>
        /// A null node, or one with another name, leaves the bytes at 0 and both arrays null. This
        /// differs from the parameterless constructor, which gives empty arrays.
        /// </summary>
        public CFeatureVolatileDefault(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "FeatureVolatileDefault")
                {
                    try
                    {
                        this.Key = Convert.ToByte(node.Attributes["Key"].Value);
                        this.MainVolume = Convert.ToByte(node.Attributes["MainVolume"].Value);
                        this.CurrentSource = Convert.ToByte(node.Attributes["CurrentSource"].Value);
                        this.CurrentMemory = Convert.ToByte(node.Attributes["CurrentMemory"].Value);
                        // RemoveEmptyEntries makes "" parse to an empty array and "10,,20" parse
                        // to {10, 20}. Any entry outside 0..255 or not a number throws, and
                        // control goes to the catch below.
                        this.GroupsVolume = node.Attributes["GroupsVolume"].Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToByte(f)).ToArray();
                        this.ZonesVolume = node.Attributes["ZonesVolume"].Value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToByte(f)).ToArray();
                        this.UserTuningEnable = Convert.ToByte(node.Attributes["UserTuningEnable"].Value);
                    }
                    catch
                    {
                        // Every field is reset here, not only the one that failed, because earlier
                        // attributes may already have been assigned before the exception.
                        this.Key = 0;
                        this.MainVolume = 0;
                        this.CurrentSource = 0;
                        this.CurrentMemory = 0;
                        this.GroupsVolume = new byte[0];
                        this.ZonesVolume = new byte[0];
                        this.UserTuningEnable = 0;
                    }
                }
            }
        }
        //==========================================================================================================
        //=================================== CONSTRUCTORS =========================================================
        //==========================================================================================================
        // Default constructor
        public CFeatureVolatileDefault()
        {
            this.Key = 0;
            this.MainVolume = 0;
            this.CurrentSource = 0;
            this.CurrentMemory = 0;
            this.GroupsVolume = new byte[0];
            this.ZonesVolume = new byte[0];
            this.UserTuningEnable = 0;
        }

        // Copy contructor
        public CFeatureVolatileDefault(byte key, byte mainVolume, byte currentSource, byte currentMemory, byte[] groupsVolume, byte[] zonesVolume, byte userTuningEnable) : base(key)
        {
            // Key is already passed to the base constructor above, and it is assigned again here
            // as well.
            this.Key = key;
            this.MainVolume = mainVolume;
            this.CurrentSource = currentSource;
            this.CurrentMemory = currentMemory;
            // Each array is copied element by element, so the caller's array and this object stay
            // separate. A null argument stays null.
            if (groupsVolume != null)
            {
                this.GroupsVolume = new byte[groupsVolume.Length];
                for (int i = 0; i < groupsVolume.Length; i++)
                {
                    this.GroupsVolume[i] = groupsVolume[i];
                }
            }
            else
            {
                this.GroupsVolume = null;
            }
            if (zonesVolume != null)
            {
                this.ZonesVolume = new byte[zonesVolume.Length];
                for (int i = 0; i < zonesVolume.Length; i++)
                {
                    this.ZonesVolume[i] = zonesVolume[i];
                }
            }
            else
            {
                this.ZonesVolume = null;
            }
            this.UserTuningEnable = userTuningEnable;
        }
        public DataInterfaces.IData Clone()
        {
            // The arrays are passed as they are, because the constructor makes the copies.
            return new CFeatureVolatileDefault(this.Key, this.MainVolume, this.CurrentSource, this.CurrentMemory, this.GroupsVolume, this.ZonesVolume, this.UserTuningEnable);
        }
    }
}
