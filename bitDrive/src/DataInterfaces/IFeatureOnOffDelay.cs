namespace DataInterfaces
{
    /// <summary>
    /// The turn-on / turn-off delay feature (CFeatureOnOffDelay).
    /// </summary>
    public interface IFeatureOnOffDelay : IFeature
    {
    }
}
