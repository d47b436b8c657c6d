namespace DataInterfaces
{
    /// <summary>
    /// Device-wide settings (CDevice).
    /// </summary>
    public interface IDevice : IData
    {
    }
}
