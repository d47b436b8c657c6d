/*
 * Declares a feature whose enabled flag is one byte, serializable to XML.
 */
namespace DataInterfaces
{
    public interface IFeatureRVA : IXmlSerializable
    {
        byte IsEnabled { get; set; }
    }
}
