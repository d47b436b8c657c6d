namespace DataInterfaces
{
    /// <summary>
    /// A trigger input (CTrigger).
    /// </summary>
    public interface ITrigger : IData
    {
    }
}
