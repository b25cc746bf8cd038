/*
 * Runs an async delegate on the thread pool and blocks the caller until it finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mitero.Helpers
{
	internal static class AsyncHelper
	{
		private static readonly TaskFactory TaskFactory = new
			TaskFactory(CancellationToken.None,
				TaskCreationOptions.None,
				TaskContinuationOptions.None,
				TaskScheduler.Default);

		public static TResult RunSync<TResult>(Func<Task<TResult>> func)
		{
			// Unwrap waits for the delegate's inner task, not just for StartNew; GetResult
			// rethrows that task's exception directly instead of wrapping it.
			return TaskFactory
				.StartNew(func)
				.Unwrap()
				.GetAwaiter()
				.GetResult();
		}

		public static void RunSync(Func<Task> func)
		{
			TaskFactory
				.StartNew(func)
				.Unwrap()
				.GetAwaiter()
				.GetResult();
		}
	}
}
