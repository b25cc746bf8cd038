using System.Threading.Tasks;
using Mitero.Helpers;

namespace Mitero.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without being awaited. A failure is observed here, so it does not
        /// surface later as an unobserved task exception.
        /// </summary>
        public static void Forget(this Task task)
        {
            task?.ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>
        /// Awaiting the result resumes on the UI dispatcher given to <see cref="UIContextAwaiter.Initialize"/>.
        /// </summary>
        public static UIContextAwaiter<T> ContinueOnUIThread<T>(this Task<T> task)
        {
            return new UIContextAwaiter<T>(task);
        }

        /// <summary>
        /// A separate task that ends as the given one ends (a failure is passed on), whose waiters
        /// resume on the thread pool rather than inside the code that completes the given task.
        /// </summary>
        public static async Task ContinueAsync(this Task task)
        {
            await task.ConfigureAwait(false);
        }
    }
}
