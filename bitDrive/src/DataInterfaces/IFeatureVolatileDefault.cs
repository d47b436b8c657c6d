namespace DataInterfaces
{
    /// <summary>
    /// The volatile defaults feature (CFeatureVolatileDefault).
    /// </summary>
    public interface IFeatureVolatileDefault : IFeature
    {
    }
}
