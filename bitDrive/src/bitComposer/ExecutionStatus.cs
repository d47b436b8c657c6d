namespace bitComposer
{
    /// <summary>
    /// The results of the main window's device actions (finalize, load from memory, send): Success
    /// is 0, as the link's commands return it, so a command's own code passes through unchanged.
    /// </summary>
    public enum ExecutionStatus
    {
        Success = 0,
        Error = 1,
        Forbidden = 2
    }
}
