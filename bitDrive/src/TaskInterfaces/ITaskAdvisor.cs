using System;

namespace TaskInterfaces
{
    /// <summary>
    /// A panel that tells its owner when a longer task starts and ends, so the owner can show it
    /// is busy in between.
    /// </summary>
    public interface ITaskAdvisor
    {
        event EventHandler TaskStarting;
        event EventHandler TaskEnding;
    }
}
