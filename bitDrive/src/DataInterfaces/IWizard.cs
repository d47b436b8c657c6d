namespace DataInterfaces
{
    /// <summary>
    /// The stored state of the configuration wizard (CWizard).
    /// </summary>
    public interface IWizard : IData
    {
    }
}
