/*
 * Runs an asynchronous delegate and turns any thrown exception into an ActionResult instead of
 * letting it propagate, so callers can await it and check Success.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Mitero.Wpf.Actions
{
    public class SafeAction<T>
	{
		private readonly Func<Task<ActionResult<T>>> action;

		public SafeAction(Func<Task<T>> action)
		{
			// The caller's delegate is only wrapped here; it runs when the instance is awaited or
			// Result is read.
			this.action = async () => {
				try {
					T result = await action().ConfigureAwait(false);
					return ActionResult<T>.Create(result);
				}
				catch (Exception exception) {
					return ActionResult<T>.Create(exception);
				}
			};
		}

		/// <summary>
		/// Blocks until the delegate finishes, and each read of Result, like each await, runs the
		/// delegate again.
		/// </summary>
		public ActionResult<T> Result => action().Result;

		[DebuggerStepThrough]
		public TaskAwaiter<ActionResult<T>> GetAwaiter() => action().GetAwaiter();
	}

	public class SafeAction
	{
		private readonly Func<Task<ActionResult>> action;

		public SafeAction(Func<Task> action)
		{
			this.action = async () => {
				try {
					await action().ConfigureAwait(false);
					return ActionResult.Create();
				}
				catch (Exception exception) {
					return ActionResult.Create(exception);
				}
			};
		}

		[DebuggerStepThrough]
		public TaskAwaiter<ActionResult> GetAwaiter() => action().GetAwaiter();
	}
}
