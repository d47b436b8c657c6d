using DataInterfaces;
using System;
using System.Linq;
using System.Xml;

namespace DataModels
{
    /// <summary>
    /// A general-purpose input trigger: the actions the device offers for it, the chosen action
    /// with its parameter, the release time and the label of its pin. CTriggerGpHiIn and
    /// CTriggerGpLoIn differ only in their element name, as the device tells them apart by type.
    /// </summary>
    public abstract class CTriggerGpIn : CTrigger
    {
        private byte action;
        private byte[] actionParameter;
        private ushort releaseTimeInMs;

        /// <summary>
        /// The TriggerAction values the device offers for this input.
        /// </summary>
        public byte[] ActionCollection { get; private set; }
        public byte Action { get => action; set => SetField(ref action, value); }
        public byte[] ActionParameter { get => actionParameter; set => SetField(ref actionParameter, value); }
        public ushort ReleaseTimeInMs { get => releaseTimeInMs; set => SetField(ref releaseTimeInMs, value); }
        public byte PinLabelLength { get; private set; }
        public string PinLabel { get; private set; }

        protected XmlElement CreateXmlElement(ref XmlDocument document, string elementName)
        {
            XmlElement triggerElement = document.CreateElement(elementName);
            triggerElement.SetAttribute("Key", Key.ToString());
            triggerElement.SetAttribute("IsEnabled", IsEnabled.ToString());
            triggerElement.SetAttribute("ActionCollection", string.Join(",", ActionCollection.Select(f => f.ToString())));
            triggerElement.SetAttribute("Action", Action.ToString());
            triggerElement.SetAttribute("ActionParameter", string.Join(",", ActionParameter.Select(f => f.ToString())));
            triggerElement.SetAttribute("ReleaseTimeInMs", ReleaseTimeInMs.ToString());
            triggerElement.SetAttribute("PinLabelLength", PinLabelLength.ToString());
            triggerElement.SetAttribute("PinLabel", PinLabel);

            return triggerElement;
        }

        /// <summary>
        /// Any failure resets every field. A node with another name leaves the defaults.
        /// </summary>
        protected CTriggerGpIn(XmlNode node, string elementName)
        {
            ActionCollection = new byte[0];
            actionParameter = new byte[0];
            PinLabel = string.Empty;
            if (node != null && node.Name == elementName)
            {
                try
                {
                    Key = Convert.ToByte(node.Attributes["Key"].Value);
                    IsEnabled = Convert.ToByte(node.Attributes["IsEnabled"].Value);
                    ActionCollection = ToBytes(node.Attributes["ActionCollection"].Value);
                    Action = Convert.ToByte(node.Attributes["Action"].Value);
                    ActionParameter = ToBytes(node.Attributes["ActionParameter"].Value);
                    ReleaseTimeInMs = Convert.ToUInt16(node.Attributes["ReleaseTimeInMs"].Value);
                    PinLabelLength = Convert.ToByte(node.Attributes["PinLabelLength"].Value);
                    PinLabel = node.Attributes["PinLabel"].Value;
                }
                catch
                {
                    Key = 0;
                    IsEnabled = 0;
                    ActionCollection = new byte[0];
                    Action = 0;
                    ActionParameter = new byte[0];
                    ReleaseTimeInMs = 0;
                    PinLabelLength = 0;
                    PinLabel = string.Empty;
                }
            }
        }

        private static byte[] ToBytes(string text)
        {
            return text.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).Select(f => Convert.ToByte(f)).ToArray();
        }

        /// <summary>
        /// The arrays are copied, so the trigger shares none with the caller.
        /// </summary>
        protected CTriggerGpIn(byte key, byte isEnabled, byte[] actionCollection, byte action, byte[] actionParameter, ushort releaseTimeInMs, byte pinLabelLength, string pinLabel)
            : base(key, isEnabled)
        {
            ActionCollection = actionCollection == null ? new byte[0] : (byte[])actionCollection.Clone();
            this.action = action;
            this.actionParameter = actionParameter == null ? new byte[0] : (byte[])actionParameter.Clone();
            this.releaseTimeInMs = releaseTimeInMs;
            PinLabelLength = pinLabelLength;
            PinLabel = pinLabel ?? string.Empty;
        }
    }
}
