/*
 * General-purpose input trigger that differs from its base only in the XML element name it writes
 * and expects, TriggerGpHiIn; fields and parsing come from CTriggerGpIn. CreateXmlElement and
 * Clone are declared with new, so they hide the base members, and a call through a base-typed
 * reference runs the base method instead.
 */
using DataInterfaces;
using System.Xml;

namespace DataModels
{
    /// <summary>
    /// General-purpose input trigger of type CTrigger.TriggerType.TRIGGER_GP_HI_IN.
    /// </summary>
    public class CTriggerGpHiIn : CTriggerGpIn
    {
        public new XmlElement CreateXmlElement(ref XmlDocument document)
        {
            return CreateXmlElement(ref document, "TriggerGpHiIn");
        }

        public CTriggerGpHiIn(XmlNode node)
            : base(node, "TriggerGpHiIn")
        {
        }

        public CTriggerGpHiIn(byte key, byte isEnabled, byte[] actionCollection, byte action, byte[] actionParameter, ushort releaseTimeInMs, byte pinLabelLength, string pinLabel)
            : base(key, isEnabled, actionCollection, action, actionParameter, releaseTimeInMs, pinLabelLength, pinLabel)
        {
        }

        public new IData Clone()
        {
            return new CTriggerGpHiIn(Key, IsEnabled, ActionCollection, Action, ActionParameter, ReleaseTimeInMs, PinLabelLength, PinLabel);
        }
    }
}
