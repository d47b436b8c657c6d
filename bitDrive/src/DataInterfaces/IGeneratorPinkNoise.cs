namespace DataInterfaces
{
    /// <summary>
    /// Pink noise generator.
    /// </summary>
    public interface IGeneratorPinkNoise : IGenerator
    {
    }
}
