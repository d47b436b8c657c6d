/*
 * General-purpose input trigger that differs from its base only in the XML element name it writes
 * and expects, TriggerGpLoIn; fields and parsing come from CTriggerGpIn. CreateXmlElement and
 * Clone are declared with new, so they hide the base members, and a call through a base-typed
 * reference runs the base method instead.
 */
using DataInterfaces;
using System.Xml;

namespace DataModels
{
    /// <summary>
    /// General-purpose input trigger of type CTrigger.TriggerType.TRIGGER_GP_LO_IN.
    /// </summary>
    public class CTriggerGpLoIn : CTriggerGpIn
    {
        public new XmlElement CreateXmlElement(ref XmlDocument document)
        {
            return CreateXmlElement(ref document, "TriggerGpLoIn");
        }

        public CTriggerGpLoIn(XmlNode node)
            : base(node, "TriggerGpLoIn")
        {
        }

        public CTriggerGpLoIn(byte key, byte isEnabled, byte[] actionCollection, byte action, byte[] actionParameter, ushort releaseTimeInMs, byte pinLabelLength, string pinLabel)
            : base(key, isEnabled, actionCollection, action, actionParameter, releaseTimeInMs, pinLabelLength, pinLabel)
        {
        }

        public new IData Clone()
        {
            return new CTriggerGpLoIn(Key, IsEnabled, ActionCollection, Action, ActionParameter, ReleaseTimeInMs, PinLabelLength, PinLabel);
        }
    }
}
