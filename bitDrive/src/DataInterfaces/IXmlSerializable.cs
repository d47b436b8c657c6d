using System.Xml;

namespace DataInterfaces
{
    /// <summary>
    /// Writes the element of one model into a configuration document. Each implementer reads the
    /// same element back in its constructor taking an XmlNode.
    /// </summary>
    public interface IXmlSerializable
    {
        XmlElement CreateXmlElement(ref XmlDocument document);
    }
}
