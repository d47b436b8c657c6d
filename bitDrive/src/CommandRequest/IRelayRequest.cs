namespace CommandRequestInterfaces
{
    /// <summary>
    /// A request taking parameters of type T and giving an int result code and a response of type
    /// TR.
    /// </summary>
    public interface IRelayRequest<T, TR>
    {
        int Execute(T parameters, out TR response);
        bool CanExecute(T parameters);
    }
}
