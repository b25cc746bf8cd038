/*
 * Holds an async off delegate together with its FeatureBuilder until OnAsync supplies the on
 * delegate. OnAsync then builds an on/off AsyncFeatureFlag, which reads the name, provider,
 * default value and hook back through FeatureBuilder.
 */
using System;
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
	public class AsyncFeatureOffBuilder
	{
		/// <summary>
		/// Inner feature builder value
		/// </summary>
		public FeatureBuilder FeatureBuilder { get; private set; }

		/// <summary>
		/// Function for action when flag is turned off
		/// </summary>
		public Func<Task> OffAction { get; private set; }

		public AsyncFeatureOffBuilder(FeatureBuilder builder, Func<Task> offAction)
		{
			FeatureBuilder = builder;
			// A null off delegate is rejected here, so the error surfaces at the OffAsync call
			// rather than when the flag runs.
			OffAction = offAction ?? throw new System.ArgumentNullException(nameof(offAction));
		}

		/// <summary>
		/// Build Async On/Off flag
		/// </summary>
		/// <param name="onAction">Function for action when flag is turned on</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <returns><see cref="AsyncFeatureFlag"/></returns>
		public AsyncFeatureFlag OnAsync(Func<Task> onAction)
		{
			if(onAction == null)
				throw new ArgumentNullException(nameof(onAction));

			// Passes this builder so the flag constructor can read both FeatureBuilder and
			// OffAction from it.
			return new AsyncFeatureFlag(this, onAction);
		}
	}
	
	/// <summary>
	/// Same as the class above, for off and on delegates that produce a TResult.
	/// </summary>
	public class AsyncFeatureOffBuilder<TResult>
	{
		public FeatureBuilder<TResult> FeatureBuilder { get; private set; }
		
		public Func<Task<TResult>> OffAction { get; private set; }

		public AsyncFeatureOffBuilder(FeatureBuilder<TResult> builder, Func<Task<TResult>> offAction)
		{
			FeatureBuilder = builder;
			OffAction = offAction ?? throw new System.ArgumentNullException(nameof(offAction));
		}
		
		public AsyncFeatureFlag<TResult> OnAsync(Func<Task<TResult>> onAction)
		{
			if(onAction == null)
				throw new ArgumentNullException(nameof(onAction));
			
			// The flag returns the off delegate's result when the provider reports the feature as
			// disabled.
			return new AsyncFeatureFlag<TResult>(this, onAction);
		}
	}
	
	/// <summary>
	/// Same as the class above, for delegates that take a TRequest and produce a TResult.
	/// </summary>
	public class AsyncFeatureOffBuilder<TRequest, TResult>
	{
		public FeatureBuilder<TRequest, TResult> FeatureBuilder { get; private set; }
		
		public Func<TRequest, Task<TResult>> OffAction { get; private set; }

		public AsyncFeatureOffBuilder(FeatureBuilder<TRequest, TResult> builder, Func<TRequest, Task<TResult>> offAction)
		{
			FeatureBuilder = builder;
			OffAction = offAction ?? throw new System.ArgumentNullException(nameof(offAction));
		}
		
		public AsyncFeatureFlag<TRequest, TResult> OnAsync(Func<TRequest, Task<TResult>> onAction)
		{
			if(onAction == null)
				throw new ArgumentNullException(nameof(onAction));
			
			// The request passed to ExecuteAsync reaches whichever of the two delegates is chosen.
			return new AsyncFeatureFlag<TRequest, TResult>(this, onAction);
		}
	}
}
