namespace DataInterfaces
{
    /// <summary>
    /// One input channel of the ADS Maestro AR feature.
    /// </summary>
    public interface IFeatureAdsMaestroArInputChannel : IData
    {
        string Name { get; }
        float Sensitivity { get; }
    }
}
