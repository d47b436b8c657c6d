namespace DataInterfaces
{
    /// <summary>
    /// White noise generator.
    /// </summary>
    public interface IGeneratorWhiteNoise : IGenerator
    {
    }
}
