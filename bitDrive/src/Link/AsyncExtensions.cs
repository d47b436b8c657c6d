/*
 * Lets an awaiter stop waiting on a task when a CancellationToken fires.
 */
namespace Link
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public static class AsyncExtensions
    {
        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // The task races a TaskCompletionSource completed by the token registration. If the
            // token wins, OperationCanceledException is thrown while the original task keeps
            // running.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).TrySetResult(true), tcs))
                if (task != await Task.WhenAny(task, tcs.Task)) throw new OperationCanceledException(cancellationToken);
            return task.Result;
        }
    }
}
