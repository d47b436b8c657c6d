namespace DataInterfaces
{
    /// <summary>
    /// Data that checks itself and keeps the results, with messages in the given language.
    /// </summary>
    public interface IDataValidation
    {
        void DataValidator(Culture.ILanguagePack languagePack);
    }
}
