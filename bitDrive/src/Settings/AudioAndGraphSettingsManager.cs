/*
 * Keeps the audio source choice and two sets of RTA graph display settings, one acoustic and one
 * electric. It saves them to two XML files in the application data folder and loads them back. The
 * constructor fills in defaults, taking the vertical scale limits from constants on the main
 * window and on the monitor panel. Loading overwrites only what it finds in the files and reads
 * the graph file after the audio file. The graph reader relies on the element order that the save
 * method writes.
 */
using System;
using System.Globalization;
using System.IO;

namespace Settings
{
    public class AudioSettings
    {
        public string Source { get; set; }
    }

    public class GraphSettings
    {
        public string RtaBands { get; set; }
        public string RtaAverage { get; set; }
        public float VerticalScaleUpperValue { get; set; }
        public float VerticalScaleLowerValue { get; set; }
    }

    public class AudioAndGraphSettingsManager
    {
        /// <summary>
        /// Both files live under bitComposer.App.APPDATA_PATH. That folder must already exist,
        /// because the writer throws rather than creating directories, and saving then returns -1.
        /// </summary>
        private static readonly string AUDIO_SETTINGS_FILE = Path.Combine(bitComposer.App.APPDATA_PATH, "settings.audio.xml");
        private static readonly string GRAPH_SETTINGS_FILE = Path.Combine(bitComposer.App.APPDATA_PATH, "settings.graph.xml");

        public AudioSettings AudioSettings { get; set; }
        public GraphSettings AcousticGraphSettings { get; set; }
        public GraphSettings ElectricGraphSettings { get; set; }

        /// <summary>
        /// Strings default to empty and scale limits to the graph constants, so a missing file or
        /// element leaves these values in place.
        /// </summary>
        public AudioAndGraphSettingsManager()
        {
            this.AudioSettings = new AudioSettings();
            this.AcousticGraphSettings = new GraphSettings();
            this.ElectricGraphSettings = new GraphSettings();
            //------------------------------------------------------------------
            this.AudioSettings.Source = string.Empty;
            this.AcousticGraphSettings.RtaBands = string.Empty;
            this.AcousticGraphSettings.RtaAverage = string.Empty;
            this.AcousticGraphSettings.VerticalScaleUpperValue = Convert.ToSingle(bitComposer.MainWindow.MAX_DB_RTA_A);
            this.AcousticGraphSettings.VerticalScaleLowerValue = Convert.ToSingle(bitComposer.MainWindow.MIN_DB_RTA_A);
            this.ElectricGraphSettings.RtaBands = string.Empty;
            this.ElectricGraphSettings.RtaAverage = string.Empty;
            this.ElectricGraphSettings.VerticalScaleUpperValue = Convert.ToSingle(Controls.MonitorPanel.MAX_DB_RTA_E);
            this.ElectricGraphSettings.VerticalScaleLowerValue = Convert.ToSingle(Controls.MonitorPanel.MIN_DB_RTA_E);
        }

        /// <summary>
        /// Returns 1 when the audio file is missing, without looking at the graph file; 0 after
        /// reading both; and -1 on any exception. Values read before a failure stay assigned, so a
        /// missing graph file gives -1 after Source has already been updated.
        /// </summary>
        public int LoadAudioAndGraphSettings()
        {
            try
            {
                if (File.Exists(AUDIO_SETTINGS_FILE))
                {
                    System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(AUDIO_SETTINGS_FILE);
                    //----------------------------------------------------------
                    while (xmlReader.Read())
                    {
                        if (xmlReader.IsStartElement())
                        {
                            switch (xmlReader.Name.ToString())
                            {
                                case "Source":
                                    this.AudioSettings.Source = xmlReader.ReadElementContentAsString();
                                    break;
                            }
                        }
                    }
                    //----------------------------------------------------------
                    xmlReader.Close();
                    //----------------------------------------------------------
                    xmlReader = System.Xml.XmlReader.Create(GRAPH_SETTINGS_FILE);

                    // The graph file is read forward only, because each ReadToFollowing searches
                    // onward from the current position. Elements must therefore appear in the
                    // order Save writes them. If an Acoustic value is absent, its search runs on
                    // into the Electric section and takes that value instead; the later search for
                    // Electric then fails, so the electric settings keep their defaults.
                    if (xmlReader.ReadToFollowing("GraphSettings"))
                    {
                        if (xmlReader.ReadToFollowing("Acoustic"))
                        {
                            if (xmlReader.ReadToFollowing("RtaBands"))
                            {
                                this.AcousticGraphSettings.RtaBands = xmlReader.ReadElementContentAsString();
                            }
                            if (xmlReader.ReadToFollowing("RtaAverage"))
                            {
                                this.AcousticGraphSettings.RtaAverage = xmlReader.ReadElementContentAsString();
                            }
                            if (xmlReader.ReadToFollowing("VerticalScaleUpperValue"))
                            {
                                // Parsed with the invariant culture, matching how Save formats the
                                // floats, so the file reads the same under any regional setting.
                                // Example: -60.5 is stored and read as "-60.5" even where a comma
                                // is the decimal separator.
                                this.AcousticGraphSettings.VerticalScaleUpperValue = Convert.ToSingle(xmlReader.ReadElementContentAsString(), CultureInfo.InvariantCulture.NumberFormat);
                            }
                            if (xmlReader.ReadToFollowing("VerticalScaleLowerValue"))
                            {
                                this.AcousticGraphSettings.VerticalScaleLowerValue = Convert.ToSingle(xmlReader.ReadElementContentAsString(), CultureInfo.InvariantCulture.NumberFormat);
                            }
                        }
                        if (xmlReader.ReadToFollowing("Electric"))
                        {
                            if (xmlReader.ReadToFollowing("RtaBands"))
                            {
                                this.ElectricGraphSettings.RtaBands = xmlReader.ReadElementContentAsString();
                            }
                            if (xmlReader.ReadToFollowing("RtaAverage"))
                            {
                                this.ElectricGraphSettings.RtaAverage = xmlReader.ReadElementContentAsString();
                            }
                            if (xmlReader.ReadToFollowing("VerticalScaleUpperValue"))
                            {
                                this.ElectricGraphSettings.VerticalScaleUpperValue = Convert.ToSingle(xmlReader.ReadElementContentAsString(), CultureInfo.InvariantCulture.NumberFormat);
                            }
                            if (xmlReader.ReadToFollowing("VerticalScaleLowerValue"))
                            {
                                this.ElectricGraphSettings.VerticalScaleLowerValue = Convert.ToSingle(xmlReader.ReadElementContentAsString(), CultureInfo.InvariantCulture.NumberFormat);
                            }
                        }
                    }

                    xmlReader.Close();
                    //----------------------------------------------------------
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
        /// Overwrites both files, audio first, and returns 0 or -1. A failure while writing the
        /// graph file happens after the audio file has already been replaced. No XML declaration is
        /// written, only the root element and its children.
        /// </summary>
        public int SaveAudioAndGraphSettings()
        {
            try
            {
                // With a null encoding, XmlTextWriter writes UTF-8.
                System.Xml.XmlTextWriter xmlTextWriter = new System.Xml.XmlTextWriter(AUDIO_SETTINGS_FILE, null);
                xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
                //--------------------------------------------------------------
                xmlTextWriter.WriteStartElement("AudioSettings");
                xmlTextWriter.WriteElementString("Source", this.AudioSettings.Source);
                xmlTextWriter.WriteEndElement();
                //--------------------------------------------------------------
                xmlTextWriter.Flush();
                xmlTextWriter.Close();

                System.Xml.XmlTextWriter xmlTextWriter1 = new System.Xml.XmlTextWriter(GRAPH_SETTINGS_FILE, null);
                xmlTextWriter1.Formatting = System.Xml.Formatting.Indented;
                //--------------------------------------------------------------
                xmlTextWriter1.WriteStartElement("GraphSettings");
                //--------------------------------------------------------------
                xmlTextWriter1.WriteStartElement("Acoustic");
                // The loader finds these children with forward-only searches, so their order here
                // must match the order in which it reads them.
                xmlTextWriter1.WriteElementString("RtaBands", this.AcousticGraphSettings.RtaBands);
                xmlTextWriter1.WriteElementString("RtaAverage", this.AcousticGraphSettings.RtaAverage);
                xmlTextWriter1.WriteElementString("VerticalScaleUpperValue", this.AcousticGraphSettings.VerticalScaleUpperValue.ToString(CultureInfo.InvariantCulture));
                xmlTextWriter1.WriteElementString("VerticalScaleLowerValue", this.AcousticGraphSettings.VerticalScaleLowerValue.ToString(CultureInfo.InvariantCulture));
                xmlTextWriter1.WriteEndElement();
                //--------------------------------------------------------------
                xmlTextWriter1.WriteStartElement("Electric");
                xmlTextWriter1.WriteElementString("RtaBands", this.ElectricGraphSettings.RtaBands);
                xmlTextWriter1.WriteElementString("RtaAverage", this.ElectricGraphSettings.RtaAverage);
                xmlTextWriter1.WriteElementString("VerticalScaleUpperValue", this.ElectricGraphSettings.VerticalScaleUpperValue.ToString(CultureInfo.InvariantCulture));
                xmlTextWriter1.WriteElementString("VerticalScaleLowerValue", this.ElectricGraphSettings.VerticalScaleLowerValue.ToString(CultureInfo.InvariantCulture));
                xmlTextWriter1.WriteEndElement();
                //--------------------------------------------------------------
                xmlTextWriter1.WriteEndElement();
                //--------------------------------------------------------------
                xmlTextWriter1.Flush();
                xmlTextWriter1.Close();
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
