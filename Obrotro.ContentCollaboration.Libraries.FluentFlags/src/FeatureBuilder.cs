using System;
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
	/// <summary>
	/// Entry point for flags with no request and no result. The On and Off methods end the chain,
	/// so settings must be applied before calling them.
	/// </summary>
	public class FeatureBuilder : Builders.BaseFeatureBuilder
	{
		/// <summary>
		/// Defaults to false when WithDefaultState is not called, so a flag missing from
		/// configuration counts as off.
		/// </summary>
		public bool DefaultSwitchValue { get; protected set; }
		
		public FeatureBuilder(string featureName) : base(featureName)
		{
		}

		/// <summary>
		/// Builder with off action to provide fallback/alternate behaviour
		/// when the flag get turned off from its environment appsettings json
		/// </summary>
		/// <param name="act"><see cref="Action"/> to be executed if the flag is switch off</param>
		/// <returns><see cref="FeatureOffBuilder"/></returns>
		public FeatureOffBuilder Off(Action act)
		{
			// A null action throws from the FeatureOffBuilder constructor.
			return new FeatureOffBuilder(this, act);
		}

		/// <summary>
		/// Builder with off action to provide fallback/alternate behaviour
		/// when the flag get turned off from its environment appsettings json
		/// </summary>
		/// <param name="act"><see cref="Func"/> of type Task to be executed if the flag is switch off</param>
		/// <returns>AsyncFeatureOffBuilder</returns>
		public AsyncFeatureOffBuilder OffAsync(Func<Task> act)
		{
			return new AsyncFeatureOffBuilder(this, act);
		}

		/// <summary>
		/// Method for specifying the Action to be executed when the flag is turned on
		/// </summary>
		/// <param name="onAction"><see cref="Action"/> to be executed if the flag is switch on</param>
		/// <returns><see cref="FeatureFlag"/></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public FeatureFlag On(Action onAction)
		{
			if (onAction == null)
				throw new ArgumentNullException(nameof(onAction));
			
			return new FeatureFlag(this, onAction);
		}

		/// <summary>
		/// Method for specifying the Func Task to be executed when the flag is turned on
		/// </summary>
		/// <param name="onAction"><see cref="Func"/> of type Task to be executed if the flag is switch on</param>
		/// <returns><see cref="AsyncFeatureFlag"/></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public AsyncFeatureFlag OnAsync(Func<Task> onAction)
		{
			if (onAction == null)
				throw new ArgumentNullException(nameof(onAction));
			
			return new AsyncFeatureFlag(this, onAction);
		}

		/// <summary>
		/// Provides the feature with the configured environment default value when
		/// the flag is not set via the standard environment provider's appsettings.json.
		/// This is a reusable property for all options.
		/// Using this method negates the need to manually call the Off() method in situations
		/// where the flag needs to be true at a minimum.
		/// </summary>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public FeatureBuilder WithDefaultState(bool defaultValue)
		{
			// Read by the flag only when it is built, so call this before On or OnAsync.
			DefaultSwitchValue = defaultValue;
			return this;
		}

		/// <summary>
		/// Provides information on the execution of a flag regardless of enabled or disabled
		/// </summary>
		/// <param name="onExecution"></param>
		/// <returns></returns>
		public FeatureBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
		{
			// Replaces any earlier callback; null turns tracking off.
			OnExecution = onExecution;
			return this;
		}

		public FeatureBuilder WithProvider(FeatureConfigurationProvider provider)
		{
			SetProvider(provider);
			return this;
		}
	}

	/// <summary>
	/// Builder for flags that return a result. Unlike FeatureBuilder, On and OnAsync here do not
	/// reject a null on action.
	/// </summary>
	public class FeatureBuilder<TResult> : Builders.BaseFeatureBuilder
	{
		public bool DefaultSwitchValue { get; protected set; }
		
		public FeatureBuilder(string featureName) : base(featureName)
		{
		}

		/// <summary>
		/// Builder with off action to provide fallback/alternate behaviour
		/// when the flag get turned off from its environment appsettings json
		/// </summary>
		/// <param name="offAction"><see cref="Func"/> to be executed if the flag is switch off</param>
		/// <returns><see cref="FeatureOffBuilder"/></returns>
		public FeatureOffBuilder<TResult> Off(Func<TResult> offAction)
		{
			return new FeatureOffBuilder<TResult>(this, offAction);
		}

		
		/// <summary>
		/// Builder with off action to provide fallback/alternate behaviour
		/// when the flag get turned off from its environment appsettings json
		/// </summary>
		/// <param name="offAction"><see cref="Func"/> to be executed if the flag is switch off</param>
		/// <returns>AsyncFeatureOffBuilder</returns>
		public AsyncFeatureOffBuilder<TResult> OffAsync(Func<Task<TResult>> offAction)
		{
			return new AsyncFeatureOffBuilder<TResult>(this, offAction);
		}

		/// <summary>
		/// Method for specifying the Func to be executed when the flag is turned on
		/// </summary>
		/// <param name="onAction"><see cref="Func"/> to be executed if the flag is switch on</param>
		/// <returns><see cref="FeatureFlag"/></returns>
		public FeatureFlag<TResult> On(Func<TResult> onAction)
		{
			// No null check: a null onAction is handed to the flag as it is.
			return new FeatureFlag<TResult>(this, onAction);
		}

		
		/// <summary>
		/// Method for specifying the Func Task to be executed when the flag is turned on
		/// </summary>
		/// <param name="onAction"><see cref="Func"/> of type Task to be executed if the flag is switch on</param>
		/// <returns><see cref="AsyncFeatureFlag"/></returns>
		public AsyncFeatureFlag<TResult> OnAsync(Func<Task<TResult>> onAction)
		{
			// No null check: a null onAction is handed to the flag as it is.
			return new AsyncFeatureFlag<TResult>(this, onAction);
		}
		
		/// <summary>
		/// Provides the feature with the configured environment default value when
		/// the flag is not set via the standard environment provider's appsettings.json.
		/// This is a reusable property for all options.
		/// Using this method negates the need to manually call the Off() method in situations
		/// where the flag needs to be true at a minimum.
		/// </summary>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public FeatureBuilder<TResult> WithDefaultState(bool defaultValue)
		{
			DefaultSwitchValue = defaultValue;
			return this;
		}
		
		/// <summary>
		/// Provides information on the execution of a flag regardless of enabled or disabled
		/// </summary>
		/// <param name="onExecution"></param>
		/// <returns></returns>
		public FeatureBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
		{
			OnExecution = onExecution;
			return this;
		}

		public FeatureBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
		{
			SetProvider(provider);
			return this;
		}
	}
	
	/// <summary>
	/// Builder for flags that take a request and return a result. Its On and OnAsync also skip the
	/// null check.
	/// </summary>
	public class FeatureBuilder<TRequest, TResult> : Builders.BaseFeatureBuilder
	{
		public bool DefaultSwitchValue { get; protected set; }
		
		public FeatureBuilder(string featureName) : base(featureName)
		{
		}

		/// <summary>
		/// Builder with off action to provide fallback/alternate behaviour
		/// when the flag get turned off from its environment appsettings json
		/// </summary>
		/// <param name="offAction"><see cref="Func"/> to be executed if the flag is switch off</param>
		/// <returns><see cref="FeatureOffBuilder"/></returns>
		public FeatureOffBuilder<TRequest, TResult> Off(Func<TRequest, TResult> offAction)
		{
			return new FeatureOffBuilder<TRequest, TResult>(this, offAction);
		}
		
		
		/// <summary>
		/// Builder with off action to provide fallback/alternate behaviour
		/// when the flag get turned off from its environment appsettings json
		/// </summary>
		/// <param name="offAction"><see cref="Func"/> to be executed if the flag is switch off</param>
		/// <returns>AsyncFeatureOffBuilder</returns>
		public AsyncFeatureOffBuilder<TRequest, TResult> OffAsync(Func<TRequest, Task<TResult>> offAction)
		{
			return new AsyncFeatureOffBuilder<TRequest, TResult>(this, offAction);
		}

		/// <summary>
		/// Method for specifying the Func to be executed when the flag is turned on
		/// </summary>
		/// <param name="onAction"><see cref="Func"/> to be executed if the flag is switch on</param>
		/// <returns><see cref="FeatureFlag"/></returns>
		public FeatureFlag<TRequest, TResult> On(Func<TRequest, TResult> onAction)
		{
			// No null check: a null onAction is handed to the flag as it is.
			return new FeatureFlag<TRequest, TResult>(this, onAction);
		}

		
		/// <summary>
		/// Method for specifying the Func Task to be executed when the flag is turned on
		/// </summary>
		/// <param name="onAction"><see cref="Func"/> of type Task to be executed if the flag is switch on</param>
		/// <returns><see cref="AsyncFeatureFlag"/></returns>
		public AsyncFeatureFlag<TRequest, TResult> OnAsync(Func<TRequest, Task<TResult>> onAction)
		{
			// No null check: a null onAction is handed to the flag as it is.
			return new AsyncFeatureFlag<TRequest, TResult>(this, onAction);
		}
		
		/// <summary>
		/// Provides the feature with the configured environment default value when
		/// the flag is not set via the standard environment provider's appsettings.json.
		/// This is a reusable property for all options.
		/// Using this method negates the need to manually call the Off() method in situations
		/// where the flag needs to be true at a minimum.
		/// </summary>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public FeatureBuilder<TRequest, TResult> WithDefaultState(bool defaultValue)
		{
			DefaultSwitchValue = defaultValue;
			return this;
		}
		
		/// <summary>
		/// Provides information on the execution of a flag regardless of enabled or disabled
		/// </summary>
		/// <param name="onExecution"></param>
		/// <returns></returns>
		public FeatureBuilder<TRequest, TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
		{
			OnExecution = onExecution;
			return this;
		}

		public FeatureBuilder<TRequest, TResult> WithProvider(FeatureConfigurationProvider provider)
		{
			SetProvider(provider);
			return this;
		}
	}
}
