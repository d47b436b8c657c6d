using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Culture;

namespace Help
{
    /// <summary>
    /// Opens the help page of a topic, in the language in use, with the default browser. The
    /// pages are shipped in the application data folder: Help/&lt;language code&gt;/&lt;id&gt;.html.
    /// The same pages serve every product, so the product code does not choose among them.
    /// </summary>
    public static class HelpManager
    {
        public const string HELP_FOLDER = "Help";

        /// <summary>
        /// False when the page of that topic and language is missing or no program opens it.
        /// </summary>
        public static bool ShowHelp(HelpId helpId, string productCode, CultureManager cultureManager)
        {
            string page = GetHelpPage(Path.Combine(bitComposer.App.APPDATA_PATH, HELP_FOLDER), helpId, cultureManager?.LanguageCode);
            if (page == null)
            {
                return false;
            }

            try
            {
                Process.Start(page);
            }
            catch (Win32Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The page of a topic in a language under helpFolder, or null if there is none.
        /// </summary>
        public static string GetHelpPage(string helpFolder, HelpId helpId, string languageCode)
        {
            if (string.IsNullOrEmpty(languageCode))
            {
                return null;
            }

            string page = Path.Combine(helpFolder, languageCode, helpId.ToString() + ".html");
            return File.Exists(page) ? page : null;
        }
    }
}
