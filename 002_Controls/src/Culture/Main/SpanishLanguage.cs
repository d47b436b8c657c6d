using System.Collections.Generic;

namespace Culture
{
    /// <summary>
    /// The main program's Spanish texts.
    /// </summary>
    public class SpanishLanguage : ILanguagePack
    {
        public string LanguageCode { get { return "spa"; } }

        public override string ToString() { return "Español"; }

        public IReadOnlyDictionary<string, string> Strings { get; } = new Dictionary<string, string>
        {
        };
    }
}
