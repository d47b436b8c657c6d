namespace DataInterfaces
{
    /// <summary>
    /// Tones generator.
    /// </summary>
    public interface IGeneratorTones : IGenerator
    {
    }
}
