namespace DataInterfaces
{
    /// <summary>
    /// The ADS Maestro AR feature (CFeatureAdsMaestroAr).
    /// </summary>
    public interface IFeatureAdsMaestroAr : IFeature
    {
    }
}
