namespace DataInterfaces
{
    /// <summary>
    /// The VOCAL lite feature (CFeatureVOCALlite).
    /// </summary>
    public interface IFeatureVOCALlite : IFeature
    {
    }
}
