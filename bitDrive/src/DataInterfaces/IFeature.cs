namespace DataInterfaces
{
    /// <summary>
    /// A device feature (CFeature).
    /// </summary>
    public interface IFeature : IData
    {
    }
}
