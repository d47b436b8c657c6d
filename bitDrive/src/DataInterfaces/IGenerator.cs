namespace DataInterfaces
{
    /// <summary>
    /// A signal generator of the device (CGenerator).
    /// </summary>
    public interface IGenerator : IData
    {
    }
}
