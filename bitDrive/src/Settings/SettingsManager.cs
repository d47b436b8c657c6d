/*
 * Holds the general application settings: interface language, inch units, automatic snapshots and
 * automatic update checks. It loads and saves them as one flat XML file in the application data
 * folder. Defaults set by the constructor stay in place when the file or any element is missing.
 */
using System;
using System.Globalization;
using System.IO;

namespace Settings
{
    public class SettingsManager
    {
        private static readonly string SETTINGS_FILE = Path.Combine(bitComposer.App.APPDATA_PATH, "settings.xml");

        public string LanguageCode { get; set; }
        public bool IsUnitOfMeaseureInInch { get; set; }
        public bool AutoSnapshot { get; set; }
        public bool AutoCheckUpdates { get; set; }

        public SettingsManager()
        {
            // The default language is the current UI culture's three-letter ISO code, for example
            // "eng" for English.
            LanguageCode = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
            IsUnitOfMeaseureInInch = false;
            AutoSnapshot = false;
            AutoCheckUpdates = true;
        }

        /// <summary>
        /// Returns 0 after reading, 1 when the file does not exist, and -1 on any exception.
        /// Elements are matched by name anywhere in the document.
        /// </summary>
        public int LoadSettings()
        {
            try
            {
                if (File.Exists(SETTINGS_FILE))
                {
                    System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(SETTINGS_FILE);

                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            switch (xmlReader.Name.ToString())
                            {
                                case "LanguageCode":
                                    LanguageCode = xmlReader.ReadElementContentAsString();
                                    break;
                                case "IsUnitOfMeaseureInInch":
                                    // Only the text "true", in any letter case, sets this flag and
                                    // AutoSnapshot; any other value clears them.
                                    IsUnitOfMeaseureInInch = xmlReader.ReadElementContentAsString().ToLower() == "true";
                                    break;
                                case "AutoSnapshot":
                                    AutoSnapshot = xmlReader.ReadElementContentAsString().ToLower() == "true";
                                    break;
                                case "AutoCheckUpdates":
                                    // The opposite rule: only "false", in any case, clears this
                                    // flag. An empty or unrecognised value therefore keeps update
                                    // checks on, matching the default.
                                    AutoCheckUpdates = xmlReader.ReadElementContentAsString().ToLower() != "false";
                                    break;
                            }
                        }
                    }

                    xmlReader.Close();
                }
                else
                {
                    return 1;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Overwrites the whole file and returns 0 or -1. Booleans are written as lowercase "true"
        /// or "false", which LoadSettings reads back unchanged.
        /// </summary>
        public int SaveSettings()
        {
            try
            {
                System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(SETTINGS_FILE, null);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                //--------------------------------------------------------------
                xmlTextWriter.WriteStartElement("Settings");
                xmlTextWriter.WriteElementString("LanguageCode", LanguageCode);
                xmlTextWriter.WriteElementString("IsUnitOfMeaseureInInch", IsUnitOfMeaseureInInch ? "true" : "false");
                xmlTextWriter.WriteElementString("AutoSnapshot", AutoSnapshot ? "true" : "false");
                xmlTextWriter.WriteElementString("AutoCheckUpdates", AutoCheckUpdates ? "true" : "false");
                xmlTextWriter.WriteEndElement();
                //--------------------------------------------------------------
                xmlTextWriter.Flush();
                xmlTextWriter.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }

            return 0;
        }
    }
}
