namespace DataInterfaces
{
    /// <summary>
    /// Data that can give a deep copy of itself.
    /// </summary>
    public interface IDataCloneable
    {
        IData Clone();
    }
}
