using System.Collections.Generic;

namespace Culture
{
    /// <summary>
    /// The main program's Italian texts.
    /// </summary>
    public class ItalianLanguage : ILanguagePack
    {
        public string LanguageCode { get { return "ita"; } }

        public override string ToString() { return "Italiano"; }

        public IReadOnlyDictionary<string, string> Strings { get; } = new Dictionary<string, string>
        {
        };
    }
}
