namespace DataInterfaces
{
    public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);

    /// <summary>
    /// Raised by a panel when the user changes a piece of data, with the value before and after.
    /// </summary>
    public interface INotifyDataChanged
    {
        event DataChangedEventHandler DataChanged;
    }
}
