using System.Collections.Generic;

namespace Culture
{
    /// <summary>
    /// The main program's English texts.
    /// </summary>
    public class EnglishLanguage : ILanguagePack
    {
        public string LanguageCode { get { return "eng"; } }

        public override string ToString() { return "English"; }

        public IReadOnlyDictionary<string, string> Strings { get; } = new Dictionary<string, string>
        {
        };
    }
}
