using System.Collections.Generic;

namespace Culture
{
    /// <summary>
    /// The main program's Chinese texts.
    /// </summary>
    public class ChineseLanguage : ILanguagePack
    {
        public string LanguageCode { get { return "zho"; } }

        public override string ToString() { return "中文"; }

        public IReadOnlyDictionary<string, string> Strings { get; } = new Dictionary<string, string>
        {
        };
    }
}
