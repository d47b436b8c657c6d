/*
 * Holds a keyed feature's one-byte enabled flag and moves it to and from a FeatureRVA XML element
 * whose Key and IsEnabled attributes hold decimal text; Clone builds a new instance from both
 * values.
 */
using System;
using System.Xml;
using DataInterfaces;

namespace DataModels
{
    public class CFeatureRVA : CFeature, IFeatureRVA
    {
        private byte isEnabled;
        public byte IsEnabled
        {
            get {
                return this.isEnabled;
            }
            set {
                // The value goes through the base SetField with the property name rather than
                // straight into the field.
                this.SetField(ref this.isEnabled, value, "IsEnabled");
            }
        }

        public XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement ele = document.CreateElement("FeatureRVA");
            ele.SetAttribute("Key", Key.ToString());
            ele.SetAttribute("IsEnabled", this.IsEnabled.ToString());
            return ele;
        }
        public CFeatureRVA(XmlNode node)
        {
            // A null or differently named node is skipped; a missing, non-numeric or over-255
            // attribute resets both Key and IsEnabled to zero.
            if (node != null && node.Name == "FeatureRVA")
            {
                try
                {
                    this.Key = Convert.ToByte(node.Attributes["Key"].Value);
                    this.IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                } catch {
                    this.Key = 0;
                    this.IsEnabled = 0;
                }
            }
        }
        public CFeatureRVA()
        {
            this.Key = 0;
            this.IsEnabled = 0;
        }

        public CFeatureRVA(byte key, byte isEnabled) : base(key)
        {
            this.IsEnabled = isEnabled;
        }

        public IData Clone()
        {
            return new CFeatureRVA(this.Key, this.IsEnabled);
        }
    }
}
