namespace Culture
{
    /// <summary>
    /// Implemented by everything that shows texts; setting LanguagePack refills its strings.
    /// </summary>
    public interface ILanguage
    {
        ILanguagePack LanguagePack { get; set; }
    }
}
