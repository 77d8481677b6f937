/*
 * Adapts a WaitHandle to a Task through a thread-pool wait registration. A signal completes the
 * task and a timeout cancels it; the overload without a timeout never times out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NodeV2.Services
{
    public static class ManualResetEventSlimExtensions
    {
        public static Task AsTask(this WaitHandle waitHandle)
        {
            return AsTask(waitHandle, Timeout.InfiniteTimeSpan);
        }
        
        public static Task AsTask(this WaitHandle waitHandle, TimeSpan timeout)
        {
            var tcs = new TaskCompletionSource<object>();
            // executeOnlyOnce makes the callback run a single time, and the completion source is
            // passed as state instead of being captured.
            var rwh = ThreadPool.RegisterWaitForSingleObject(waitHandle, (state, timedOut) =>
            {
                var localTcs = (TaskCompletionSource<object>) state;
                if (timedOut)
                {
                    localTcs.TrySetCanceled();
                }
                else
                {
                    localTcs.TrySetResult(null);
                }
            }, tcs, timeout, executeOnlyOnce: true);
            
            // When the task finishes either way, this continuation unregisters the wait so the
            // registration is released.
            tcs.Task.ContinueWith((_, state) => ((RegisteredWaitHandle) state).Unregister(null), rwh,
                TaskScheduler.Default);
            return tcs.Task;
        }
    }
}
