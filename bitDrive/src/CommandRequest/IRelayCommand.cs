namespace CommandRequestInterfaces
{
    /// <summary>
    /// A command taking parameters of type T and giving an int result code.
    /// </summary>
    public interface IRelayCommand<T>
    {
        int Execute(T parameters);
        bool CanExecute(T parameters);
    }
}
