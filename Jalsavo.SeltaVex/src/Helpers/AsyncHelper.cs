/*
 * Helpers for running work asynchronously. WaitForCondition polls a condition until a deadline.
 * The RunInThread overloads run a delegate on a newly created thread and share one pattern: a
 * TaskCompletionSource is completed from inside that thread with either the result or the thrown
 * exception, so callers await the task instead of joining the thread.
 */
namespace Jalsavo.SeltaVex.Helpers
{
    public static class AsyncHelper
    {
        public static void RunAndForget(this Task task) => task.ConfigureAwait(false);

        /// <summary>
        /// Checks the condition first, then sleeps checkInterval between checks. It returns false
        /// as soon as the condition holds and true once timeout elapses, so a zero timeout returns
        /// true without calling the condition.
        /// </summary>
        public static async Task<bool> WaitForCondition(Func<bool> condition, TimeSpan checkInterval, TimeSpan timeout)
        {
            var startTime = DateTime.UtcNow;
            while (DateTime.UtcNow - startTime < timeout)
            {
                if (condition())
                {
                    // Condition met within the timeout
                    return false;
                }

                await Task.Delay(checkInterval);
            }

            // Timeout reached
            return true;
        }

        public static Task RunInThread(Action action)
        {
            // Any exception thrown by action is stored in the task rather than escaping the
            // thread.
            var tcs = new TaskCompletionSource<object?>();
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.Start();
            return tcs.Task;
        }


        public static Task<T> RunInThread<T>(Func<Task<T>> func)
        {
            var tcs = new TaskCompletionSource<T>();
            // The async lambda runs on the new thread only up to its first incomplete await; the
            // rest continues wherever the awaited task resumes, and the returned task still
            // completes from there.
            var thread = new Thread(async () =>
            {
                try
                {
                    var result = await func();
                    tcs.SetResult(result);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.Start();
            return tcs.Task;
        }

        public static Task<T> RunInThread<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try
                {
                    var result = func();
                    tcs.SetResult(result);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.Start();
            return tcs.Task;
        }

        public static Task RunInThread(Func<Task> func)
        {
            var tcs = new TaskCompletionSource();
            var thread = new Thread(async () =>
            {
                try
                {
                    await func();
                    tcs.SetResult();
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.Start();
            return tcs.Task;
        }
    }
}
