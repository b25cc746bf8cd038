/*
 * Lets a task be awaited so that its continuation is registered from the WPF dispatcher thread.
 * Initialize must store a dispatcher first, and that one static Dispatcher serves both awaiters.
 * Each awaiter returns itself from GetAwaiter, and passes completion checks and results through to
 * the task's own awaiter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Mitero.Helpers
{
	public class UIContextAwaiter : INotifyCompletion
	{
		private readonly TaskAwaiter awaiter;

		public static Dispatcher Dispatcher { get; private set; }

		/// <summary>
		/// Null is rejected; a later call replaces the stored dispatcher.
		/// </summary>
		public static void Initialize(Dispatcher dispatcher)
		{
			if (dispatcher == null)
			{
				throw new ArgumentNullException("dispatcher");
			}

			Dispatcher = dispatcher;
		}

		public UIContextAwaiter(Task task)
		{
			this.awaiter = task.GetAwaiter();
		}

		public UIContextAwaiter GetAwaiter()
		{
			return this;
		}

		public bool IsCompleted
		{
			get { return this.awaiter.IsCompleted; }
		}

		public void OnCompleted(Action continuation)
		{
			// Checked when the await suspends, not at construction, so an awaiter can be built
			// before Initialize but not awaited.
			if (Dispatcher == null)
			{
				throw new InvalidOperationException("You must call UIContextAwaiter.Initialize before using this class.");
			}

			// Registration is posted to the dispatcher, so the task awaiter captures the
			// dispatcher thread's context rather than the caller's.
			Action<Action> continuationCatcher = (Action c) => { this.awaiter.OnCompleted(c); };

			Dispatcher.BeginInvoke(DispatcherPriority.Normal, continuationCatcher, continuation);
		}

		public void GetResult()
		{
			this.awaiter.GetResult();
		}
	}

	/// <summary>
	/// Generic twin that returns the task's result and uses UIContextAwaiter.Dispatcher.
	/// </summary>
	public class UIContextAwaiter<T> : INotifyCompletion
	{
		private readonly TaskAwaiter<T> awaiter;

		public UIContextAwaiter(Task<T> task)
		{
			this.awaiter = task.GetAwaiter();
		}

		public UIContextAwaiter<T> GetAwaiter()
		{
			return this;
		}

		public bool IsCompleted
		{
			get
			{
				TaskAwaiter<T> taskAwaiter = this.awaiter;
				return taskAwaiter.IsCompleted;
			}
		}

		public void OnCompleted(Action continuation)
		{
			if (UIContextAwaiter.Dispatcher == null)
			{
				throw new InvalidOperationException("You must call UIContextAwaiter.Initialize before using this class.");
			}

			Action<Action> continuationCatcher = (Action c) =>
			{
				TaskAwaiter<T> taskAwaiter = this.awaiter;
				taskAwaiter.OnCompleted(c);
			};

			UIContextAwaiter.Dispatcher.BeginInvoke(DispatcherPriority.Normal, continuationCatcher, continuation);
		}

		public T GetResult()
		{
			TaskAwaiter<T> taskAwaiter = this.awaiter;
			// Rethrows the task's exception, if any, to the awaiting code.
			return taskAwaiter.GetResult();
		}
	}
}
