namespace DataInterfaces
{
    /// <summary>
    /// Logarithmic sweep generator.
    /// </summary>
    public interface IGeneratorLogSweep : IGenerator
    {
    }
}
