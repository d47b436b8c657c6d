namespace DataInterfaces
{
    /// <summary>
    /// The remote control feature (CFeatureDRCC).
    /// </summary>
    public interface IFeatureDRCC : IFeature
    {
    }
}
