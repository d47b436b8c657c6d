namespace DataInterfaces
{
    /// <summary>
    /// Marks a piece of device data, so it can travel in DataChangedEventArgs. It has no members.
    /// </summary>
    public interface IData
    {
    }
}
