namespace DataInterfaces
{
    /// <summary>
    /// The sends of one source to one output channel (CMixer).
    /// </summary>
    public interface IMixer : IData
    {
    }
}
