/*
 * Holds a feature with an enabled byte, a channel id and a Parameters byte array. It can be built
 * empty, from explicit values, or from an XML element, and it can be written back as an element
 * named "FeatureRVA". Only Key, IsEnabled and ChannelId take part in XML reading and writing and
 * in Clone. Parameters is neither written, read nor cloned, so it stays null unless set directly.
 */
using System;
using System.Xml;

namespace DataModels
{
    public class CFeatureVOCALlite : CFeature, DataInterfaces.IFeatureVOCALlite
    {
        private byte[] parameters;

        public byte IsEnabled { get; set; }
        public byte ChannelId { get; set; }
        public byte[] Parameters { get { return this.parameters; } set { this.SetField(ref this.parameters, value); } }

        //==========================================================================================================
        //=================================== XML METHODS ==========================================================
        //==========================================================================================================
        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            // The attribute names used here must match the ones read by the XmlNode constructor
            // for a round trip to work.
            XmlElement xmlelement = document.CreateElement("FeatureRVA");

            xmlelement.SetAttribute("Key", this.Key.ToString());
            xmlelement.SetAttribute("IsEnabled", this.IsEnabled.ToString());
            xmlelement.SetAttribute("ChannelId", this.ChannelId.ToString());
            return xmlelement;
        }

        /// <summary>
        /// A null node, or one with any other name, leaves all three bytes at their default of 0.
        /// </summary>
        public CFeatureVOCALlite(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "FeatureRVA")
                {
                    // The reset in catch is needed because the fields are assigned one by one. For
                    // example, Key="3" with IsEnabled="300" sets Key to 3, then overflows a byte
                    // and throws, and the catch puts Key back to 0. A missing attribute fails the
                    // same way through NullReferenceException.
                    try
                    {
                        this.Key = Convert.ToByte(node.Attributes["Key"].Value);
                        this.IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                        this.ChannelId = Convert.ToByte(node.Attributes["ChannelId"].Value);
                    }
                    catch
                    {
                        this.Key = 0;
                        this.IsEnabled = 0;
                        this.ChannelId = 0;
                    }
                }
            }
        }

        //==========================================================================================
        // CONSTRUCTORS
        //==========================================================================================
        public CFeatureVOCALlite()
        {
            this.Key = 0;
            this.IsEnabled = 0;
            this.ChannelId = 0;
        }

        // Copy constructor
        public CFeatureVOCALlite(byte key, byte isEnabled, byte channelId)
        {
            this.Key = key;
            this.IsEnabled = isEnabled;
            this.ChannelId = channelId;
        }

        public DataInterfaces.IData Clone()
        {
            // Every field passed here is a byte, so the clone shares nothing with the source.
            return new CFeatureVOCALlite(this.Key, this.IsEnabled, this.ChannelId);
        }
    }
}
