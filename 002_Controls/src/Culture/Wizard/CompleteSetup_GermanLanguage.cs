using System.Collections.Generic;

namespace Culture
{
    /// <summary>
    /// The configuration wizard's German texts.
    /// </summary>
    public class CompleteSetup_GermanLanguage : ILanguagePack
    {
        public string LanguageCode { get { return "deu"; } }

        public override string ToString() { return "Deutsch"; }

        public IReadOnlyDictionary<string, string> Strings { get; } = new Dictionary<string, string>
        {
        };
    }
}
