using System.Collections.Generic;

namespace Culture
{
    /// <summary>
    /// One language's texts, looked up by code ("6.2.2", "fea.2.4.1", "BTN_next", ...).
    /// LanguageCode is the three-letter ISO name, as SettingsManager stores it ("eng", "deu").
    /// </summary>
    public interface ILanguagePack
    {
        string LanguageCode { get; }

        IReadOnlyDictionary<string, string> Strings { get; }
    }
}
