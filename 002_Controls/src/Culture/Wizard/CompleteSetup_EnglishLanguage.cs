using System.Collections.Generic;

namespace Culture
{
    /// <summary>
    /// The configuration wizard's English texts.
    /// </summary>
    public class CompleteSetup_EnglishLanguage : ILanguagePack
    {
        public string LanguageCode { get { return "eng"; } }

        public override string ToString() { return "English"; }

        public IReadOnlyDictionary<string, string> Strings { get; } = new Dictionary<string, string>
        {
        };
    }
}
