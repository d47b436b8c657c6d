/*
 * Extends CFeature with turn-on and turn-off delay bytes and its own "FeatureOnOffDelay" XML
 * element holding Key and both delays. CreateXmlElement and Clone are declared new, so which
 * version runs depends on the static type used for the call.
 */
using System;
using System.Xml;
using DataInterfaces;

namespace DataModels
{
    public class CFeatureOnOffDelay : CFeature, IFeatureOnOffDelay, IXmlSerializable
    {
        private byte turnOnDelay;
        /// <summary>
        /// The setters go through SetField, so listeners get PropertyChanged only when a delay
        /// actually changes.
        /// </summary>
        public byte TurnOnDelay
        {
            get { return turnOnDelay; }
            set
            {
                SetField(ref turnOnDelay, value);
            }
        }

        private byte turnOffDelay;
        public byte TurnOffDelay
        {
            get { return turnOffDelay; }
            set
            {
                SetField(ref turnOffDelay, value);
            }
        }


        /// <summary>
        /// Through a CFeature-typed reference the base method runs instead and writes a "Feature"
        /// element with Key only.
        /// </summary>
        public new XmlElement CreateXmlElement(ref XmlDocument document)
        {
            XmlElement node = document.CreateElement("FeatureOnOffDelay");

            node.SetAttribute(
                nameof(Key),
                Key.ToString());

            node.SetAttribute(
                nameof(TurnOnDelay),
                TurnOnDelay.ToString());

            node.SetAttribute(
                nameof(TurnOffDelay),
                TurnOffDelay.ToString());

            return (node);
        }

        /// <summary>
        /// The base constructor runs first and sets Key to 0; a null node or other element name
        /// keeps all three values at 0, and any missing or invalid attribute resets all three to 0.
        /// </summary>
        public CFeatureOnOffDelay(XmlNode node)
        {
            if (node != null)
            {
                if (node.Name == "FeatureOnOffDelay")
                {
                    try
                    {
                        Key = Convert.ToByte(node.Attributes[nameof(Key)].Value);
                        TurnOnDelay = Convert.ToByte(node.Attributes[nameof(TurnOnDelay)].Value);
                        TurnOffDelay = Convert.ToByte(node.Attributes[nameof(TurnOffDelay)].Value);
                    }
                    catch
                    {
                        Key = 0;
                        TurnOnDelay = 0;
                        TurnOffDelay = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Construtor por defeito
        /// </summary>
        public CFeatureOnOffDelay()
        {
            Key = 0;
            TurnOnDelay = 0;
            TurnOffDelay = 0;
        }

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="key"></param>
        public CFeatureOnOffDelay(byte key, byte turnOnDelay, byte turnOffDelay) : base(key)
        {
            TurnOnDelay = turnOnDelay;
            TurnOffDelay = turnOffDelay;
        }

        /// <summary>
        /// Copies Key and both delays into a new CFeatureOnOffDelay.
        /// </summary>
        public new IData Clone()
        {
            return (new CFeatureOnOffDelay(Key, TurnOnDelay, TurnOffDelay));
        }
    }
}
