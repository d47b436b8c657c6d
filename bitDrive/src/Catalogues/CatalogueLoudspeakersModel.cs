/*
 * Builds the loudspeaker model catalogue from XML files under the user's application-data folder.
 * GetLoudspeakerModelCatalog starts the list with a placeholder model, then reads each *.xml file
 * in LOUDSPEAKER_CATALOG_PATH, takes its Loudspeakers root and turns every child node into a
 * LoudspeakerModel. The constructor reads each field from its own attribute, so a bad attribute
 * only resets that one field to its default. A null node, or one not named Loudspeaker, gives a
 * placeholder model instead.
 */
using DataModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Catalogues
{
    /// <summary>
    /// Read-only description of one catalogue loudspeaker. The constructor sets every property
    /// once.
    /// </summary>
    public class LoudspeakerModel
    {
        /// <summary>
        /// Unique identifier of the model
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Name of the model
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Series of the model
        /// </summary>
        public string Series { get; private set; }

        /// <summary>
        /// Brand of the model
        /// </summary>
        public string Brand { get; private set; }

        /// <summary>
        /// Application type of the model
        /// </summary>
        public Extensions.OutputLoudspeakerType Type { get; private set; }

        /// <summary>
        /// Description of the model
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// High pass frenquency recommended
        /// </summary>
        public float HighPassFrequency { get; private set; }

        /// <summary>
        /// Low pass frenquency recommended
        /// </summary>
        public float LowPassFrequency { get; private set; }

        /// <summary>
        /// Contructor
        /// </summary>
        public LoudspeakerModel(XmlNode node, string unknownModelName)
        {
            // Only an element named Loudspeaker is parsed. A null node or any other child node,
            // such as an XML comment, takes the placeholder branch below.
            if (node != null && node.Name == "Loudspeaker")
            {
                // Each attribute has its own try block. A missing attribute makes Attributes[...]
                // return null, and the .Value access then throws. The catch sets that field's
                // default and leaves the other fields alone.
                try
                {
                    Id = Convert.ToString(node.Attributes["Id"].Value);
                }
                catch
                {
                    Id = CataloguesHelper.UNKNOWN_MODEL_ID;
                }

                try
                {
                    Name = Convert.ToString(node.Attributes["Name"].Value);
                }
                catch
                {
                    Name = string.Empty;
                }

                try
                {
                    Series = Convert.ToString(node.Attributes["Series"].Value);
                }
                catch
                {
                    Series = string.Empty;
                }

                try
                {
                    Brand = Convert.ToString(node.Attributes["Brand"].Value);
                }
                catch
                {
                    Brand = string.Empty;
                }

                try
                {
                    // The text is parsed as hexadecimal, so "1F" gives 31 and "0A" gives 10. The
                    // enum cast accepts any byte value, even one with no named member. Text that
                    // is not hex or is above FF throws, and the type becomes Unknown.
                    Type = (Extensions.OutputLoudspeakerType)Convert.ToByte(node.Attributes["Type"].Value, 16);
                }
                catch
                {
                    Type = Extensions.OutputLoudspeakerType.Unknown;
                }

                try
                {
                    Description = Convert.ToString(node.Attributes["Description"].Value);
                }
                catch
                {
                    Description = string.Empty;
                }

                try
                {
                    // An empty attribute counts as 0. Otherwise the text is parsed with the
                    // invariant culture, so a value such as 80.5 reads as intended whatever the
                    // current decimal separator is.
                    HighPassFrequency = Convert.ToSingle(string.IsNullOrEmpty(node.Attributes["HighPassFrequency"].Value) ? "0" : node.Attributes["HighPassFrequency"].Value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    HighPassFrequency = 0;
                }

                try
                {
                    // Parsed the same way as HighPassFrequency. For example, "2500" gives 2500, ""
                    // gives 0, and text such as "2k" throws and falls back to 0.
                    LowPassFrequency = Convert.ToSingle(string.IsNullOrEmpty(node.Attributes["LowPassFrequency"].Value) ? "0" : node.Attributes["LowPassFrequency"].Value, CultureInfo.InvariantCulture);
                }
                catch
                {
                    LowPassFrequency = 0;
                }
            }
            else
            {
                // Placeholder model. The caller's label becomes Name when one is given, otherwise
                // Name is "Unknown". Unlike in the parsed branch, Series, Brand and Description
                // are null here, not empty strings.
                if (!string.IsNullOrEmpty(unknownModelName))
                {
                    Id = CataloguesHelper.UNKNOWN_MODEL_ID;
                    Name = unknownModelName;
                    Series = null;
                    Brand = null;
                    Type = Extensions.OutputLoudspeakerType.Unknown;
                    Description = null;
                    HighPassFrequency = 0f;
                    LowPassFrequency = 0f;
                }
                else
                {
                    Id = CataloguesHelper.UNKNOWN_MODEL_ID;
                    Name = "Unknown";
                    Series = null;
                    Brand = null;
                    Type = Extensions.OutputLoudspeakerType.Unknown;
                    Description = null;
                    HighPassFrequency = 0f;
                    LowPassFrequency = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Catalogue locations and loading. The path fields are computed once, when the class is first
    /// used, from the executing assembly's trademark and product values.
    /// </summary>
    public static class CataloguesHelper
    {
        /// <summary>
        /// Catalogues Helper for id
        /// </summary>
        public const string UNKNOWN_MODEL_ID = "00000000";

        public static readonly string BRAND_NAME = AssemblyHelper.GetTrademark(Assembly.GetExecutingAssembly());
        public static readonly string APP_NAME = AssemblyHelper.GetProduct(Assembly.GetExecutingAssembly());

        /// <summary>
        /// Depends on BRAND_NAME and APP_NAME being declared above it, because static fields
        /// initialize in textual order. The result is
        /// ApplicationData/BRAND_NAME/APP_NAME/Catalogues.
        /// </summary>
        public static readonly string CATALOGUES_PATH = Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BRAND_NAME), APP_NAME), "Catalogues");

        public static readonly string LOUDSPEAKER_CATALOG_PATH = Path.Combine(CATALOGUES_PATH, "Loudspeakers");

        public static ObservableCollection<LoudspeakerModel> GetLoudspeakerModelCatalog(string unknown_model_name)
        {
            ObservableCollection<LoudspeakerModel> speakerModelCatalog = new ObservableCollection<LoudspeakerModel>();
            // The placeholder is added before any file is read, so it is always the first entry
            // and the collection is never empty.
            speakerModelCatalog.Add(new LoudspeakerModel(null, unknown_model_name));
            try
            {
                // Any exception ends the whole loop in the catch below: a missing folder, an
                // unreadable file, malformed XML, or a file with no Loudspeakers root (rootNode is
                // then null). Models already added, including those from earlier files, are kept.
                foreach (string file in Directory.EnumerateFiles(LOUDSPEAKER_CATALOG_PATH, "*.xml"))
                {
                    XmlDocument doc = new XmlDocument();
                    // A null XmlResolver stops the parser from resolving external references such
                    // as DTDs.
                    doc.XmlResolver = null;
                    string fileContented = File.ReadAllText(file);
                    doc.LoadXml(fileContented);
                    XmlNode rootNode = doc.SelectSingleNode("Loudspeakers");
                    for (int count = 0; count < rootNode.ChildNodes.Count; count++)
                    {
                        LoudspeakerModel catalogueEntry = new LoudspeakerModel(rootNode.ChildNodes[count], null);
                        speakerModelCatalog.Add(catalogueEntry);
                    }
                }
            }
            catch (Exception)
            {

            }

            return speakerModelCatalog;
        }
    }
}
