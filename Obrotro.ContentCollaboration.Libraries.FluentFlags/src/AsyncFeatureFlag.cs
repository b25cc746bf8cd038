/*
 * Runs one of several async delegates on each call, choosing it from what a
 * FeatureConfigurationProvider answers, and can report timing and outcome to an execution hook.
 * Three classes repeat the same logic: one for delegates returning a plain Task, one for delegates
 * taking a TRequest and producing a TResult, and one for parameterless delegates producing a
 * TResult. The constructor used fixes each flag to one mode (on/off, string variant or
 * experiment), and only that mode's fields are filled. Every ExecuteAsync overload leads to the
 * full overload. That overload starts a FlagExecutionContext builder and lets the mode's selector
 * record its decision there. It then awaits the chosen delegate and, when a hook exists, passes
 * the finished context to it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Enums;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
	/// <summary>
	/// Flag for delegates that return a plain Task; the mode set in the constructor decides which
	/// selector ExecuteAsync calls.
	/// </summary>
	public class AsyncFeatureFlag : BaseFlag
	{
		/// <summary>
		/// _onAction and _offAction are set only by the on/off constructors; _offAction stays null
		/// when the flag was built straight from a FeatureBuilder.
		/// </summary>
		Func<Task> _onAction;
		Func<Task> _offAction;
		/// <summary>
		/// Maps variant names to delegates and holds the fallback key for the string-variant mode;
		/// the fallback must be a key of the map, because SelectVariantAction indexes the map with
		/// it directly.
		/// </summary>
		ReadOnlyDictionary<string, Func<Task>> _variantActions;
		FeatureFlagType _flagType;
		string _defaultVariant;
		/// <summary>
		/// Passed to the provider as the on/off default; it stays false in the variant and
		/// experiment modes, which never read it.
		/// </summary>
		bool _defaultBoolean;
		/// <summary>
		/// Kept whole because the experiment mode reads its default state, control and candidate
		/// delegates and experiment provider on every call.
		/// </summary>
		AsyncFeatureExperimentBuilder _experimentBuilder;

		/// <summary>
		/// Direct on/off flag with no off delegate, so a disabled flag runs nothing.
		/// </summary>
		public AsyncFeatureFlag(FeatureBuilder builder, Func<Task> onAction) : base(builder.OnExecution)
		{
			Name = builder.FeatureName;
			_configurationProvider = builder.ConfigurationProvider;
			_flagType = FeatureFlagType.OnOff;
			_onAction = onAction;
			_defaultBoolean = builder.DefaultSwitchValue;
		}

		/// <summary>
		/// On/off flag whose off delegate comes from the off builder; its name, provider, default
		/// value and hook come from the FeatureBuilder that builder wraps.
		/// </summary>
		public AsyncFeatureFlag(AsyncFeatureOffBuilder builder, Func<Task> onAction) : base(builder.FeatureBuilder.OnExecution)
		{
			Name = builder.FeatureBuilder.FeatureName;
			_configurationProvider = builder.FeatureBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.OnOff;
			_offAction = builder.OffAction;
			_onAction = onAction;
			_defaultBoolean = builder.FeatureBuilder.DefaultSwitchValue;
		}

		/// <summary>
		/// The default variant arrives as a separate argument rather than being read from the
		/// builder.
		/// </summary>
		public AsyncFeatureFlag(AsyncFeatureVariantBuilder variantBuilder, string defaultVariant) : base(variantBuilder.OnExecution)
		{
			Name = variantBuilder.FeatureName;
			_configurationProvider = variantBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.StringVariant;
			_variantActions = variantBuilder.Variants;
			_defaultVariant = defaultVariant;
		}

		public AsyncFeatureFlag(AsyncFeatureExperimentBuilder experimentBuilder) : base(experimentBuilder.OnExecution)
		{
			Name = experimentBuilder.FeatureName;
			_configurationProvider = experimentBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.Experiment;
			_experimentBuilder = experimentBuilder;
		}

		/// <summary>
		/// The shorter overloads fill in any missing context with the Default() instances and
		/// forward to the full overload.
		/// </summary>
		public Task ExecuteAsync()
		{
			return ExecuteAsync(UserContext.Default(), RequestContext.Default());
		}

		public Task ExecuteAsync(UserContext userContext)
		{
			return ExecuteAsync(userContext, RequestContext.Default());
		}

		public Task ExecuteAsync(RequestContext requestContext)
		{
			return ExecuteAsync(UserContext.Default(), requestContext);
		}

		public async Task ExecuteAsync(UserContext userContext, RequestContext requestContext)
		{
			// The context builder is created before selection, so the selector can add its
			// decision (enabled state or variant) to the same record the hook later receives.
			var contextBuilder = new FlagExecutionContext.Builder()
				.WithFlagName(Name)
				.WithUserContext(userContext)
				.WithRequestContext(requestContext);
			Func<Task> action;
			switch (_flagType)
			{
				case FeatureFlagType.OnOff:
					action = SelectOnOffAction(userContext, contextBuilder);
					break;
				case FeatureFlagType.StringVariant:
					action = SelectVariantAction(userContext, contextBuilder);
					break;
				case FeatureFlagType.Experiment:
					action = SelectExperimentAction(userContext, requestContext, contextBuilder);
					break;
				// A mode with no selector leaves action null, so the call does nothing.
				default:
					action = null;
					break;
			}

			// When there is nothing to run, for example an on/off flag that is off with no off
			// delegate, the method returns before the hook, so no context is reported for this
			// call.
			if (action == null)
				return;

			// Without a hook the delegate is simply awaited: exceptions propagate and no timing is
			// taken.
			if (_onExecution == null)
			{
				await action().ConfigureAwait(false);
				return;
			}
			// If execution stats tracking is enabled (using OnExecution), use stopwatch to track
			// the time taken for the execution of the action.
			var sw = Stopwatch.StartNew();
			// The measured time covers the whole awaited delegate, including time spent suspended,
			// in whole milliseconds from the stopwatch started just above.
			try
			{
				await action().ConfigureAwait(false);
				contextBuilder.WithExecutionTimeInMs(sw.ElapsedMilliseconds).WithSuccessfulStatus();
				_onExecution(contextBuilder.ToContext());
			}
			catch (Exception e)
			{
				// On failure the hook still receives the context with the elapsed time and the
				// exception, and then throw; rethrows the same exception with its original stack
				// trace.
				contextBuilder.WithExecutionTimeInMs(sw.ElapsedMilliseconds).WithException(e);
				_onExecution(contextBuilder.ToContext());
				throw;
			}
		}

		/// <summary>
		/// Asks the provider for a variant name, passing _defaultVariant as its fallback, and
		/// returns the mapped delegate. Example: the map holds keys a and b, the default is a, and
		/// the provider answers c; the context then records a and a's delegate is returned.
		/// </summary>
		Func<Task> SelectVariantAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
		{
			var variant = _configurationProvider.GetVariant(Name, userContext, _defaultVariant);
			if (_variantActions.ContainsKey(variant))
			{
				contextBuilder.WithVariant(variant);
				return _variantActions[variant];
			}

			// The variant recorded here is the default, not the unknown name the provider
			// returned.
			contextBuilder.WithVariant(_defaultVariant);
			return _variantActions[_defaultVariant];
		}

		/// <summary>
		/// Records the provider's boolean, then returns the on delegate, the off delegate, or null
		/// when the flag is off and no off delegate was configured.
		/// </summary>
		Func<Task> SelectOnOffAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
		{
			var isEnabled = _configurationProvider.IsEnabled(Name, userContext, _defaultBoolean);
			contextBuilder.WithIsEnabled(isEnabled);
			if (isEnabled)
				return _onAction;
			if (_offAction != null)
				return _offAction;
			return null;
		}

		/// <summary>
		/// Maps the provider's answer onto one of four experiment configurations, then either
		/// returns the control delegate directly or lets the experiment provider choose.
		/// </summary>
		Func<Task> SelectExperimentAction(UserContext userContext, RequestContext requestContext, FlagExecutionContext.Builder contextBuilder)
		{
			// The fallback passed to the provider is the lowercased name of DefaultState, so it
			// can match the lowercase labels below.
			var variant = _configurationProvider.GetVariant(Name, userContext, _experimentBuilder.DefaultState.ToString().ToLower());
			// The raw provider answer is recorded even when it matches no label and the off
			// configuration is used.
			contextBuilder.WithVariant(variant);
			ExperimentConfig<Func<Task>> experimentConfig;
			switch (variant)
			{
				case "running":
					experimentConfig = ExperimentConfig<Func<Task>>.GetRunningConfig(_experimentBuilder.ControlAction,
						_experimentBuilder.CandidateAction);
					break;
				// Here the arguments are candidate then control, the reverse of the order in the
				// running case.
				case "confirming":
					experimentConfig = ExperimentConfig<Func<Task>>.GetConfirmingConfig(_experimentBuilder.CandidateAction,
						_experimentBuilder.ControlAction);
					break;
				case "successful":
					experimentConfig = ExperimentConfig<Func<Task>>.GetSuccessfulConfig(_experimentBuilder.CandidateAction);
					break;
				// Any other string, including one that differs only in case, selects the off
				// configuration, which is built from the control delegate alone.
				default:
					experimentConfig = ExperimentConfig<Func<Task>>.GetOffConfig(_experimentBuilder.ControlAction);
					break;
			}

			// When the chosen configuration is not enabled, its Control delegate is returned
			// without consulting the experiment provider.
			if (!experimentConfig.IsEnabled)
				return experimentConfig.Control;

			// Otherwise the experiment provider returns the delegate to run, given the builder,
			// the configuration and the request context; ExecuteAsync then awaits and times it
			// like any other action.
			return _experimentBuilder.ExperimentProvider.GetExperimentActionAsync(_experimentBuilder, experimentConfig, requestContext);
		}
	}

	/// <summary>
	/// Same selection and reporting as the class above, for delegates that take a TRequest and
	/// produce a TResult.
	/// </summary>
	public class AsyncFeatureFlag<TRequest, TResult> : BaseFlag
	{
		Func<TRequest, Task<TResult>> _onAction;
		Func<TRequest, Task<TResult>> _offAction;
		ReadOnlyDictionary<string, Func<TRequest, Task<TResult>>> _variantActions;
		FeatureFlagType _flagType;
		string _defaultVariant;
		bool _defaultBoolean;
		AsyncFeatureExperimentBuilder<TRequest, TResult> _experimentBuilder;

		public AsyncFeatureFlag(FeatureBuilder<TRequest, TResult> builder, Func<TRequest, Task<TResult>> onAction) : base(builder.OnExecution)
		{
			Name = builder.FeatureName;
			_configurationProvider = builder.ConfigurationProvider;
			_flagType = FeatureFlagType.OnOff;
			_onAction = onAction;
			_defaultBoolean = builder.DefaultSwitchValue;
		}

		public AsyncFeatureFlag(AsyncFeatureOffBuilder<TRequest, TResult> builder, Func<TRequest, Task<TResult>> onAction) : base(builder.FeatureBuilder.OnExecution)
		{
			Name = builder.FeatureBuilder.FeatureName;
			_configurationProvider = builder.FeatureBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.OnOff;
			_offAction = builder.OffAction;
			_onAction = onAction;
			_defaultBoolean = builder.FeatureBuilder.DefaultSwitchValue;
		}

		public AsyncFeatureFlag(AsyncFeatureVariantBuilder<TRequest, TResult> builder, string defaultVariant) : base(builder.OnExecution)
		{
			Name = builder.FeatureName;
			_configurationProvider = builder.ConfigurationProvider;
			_flagType = FeatureFlagType.StringVariant;
			_variantActions = builder.Variants;
			_defaultVariant = defaultVariant;
		}

		public AsyncFeatureFlag(AsyncFeatureExperimentBuilder<TRequest, TResult> experimentBuilder) : base(experimentBuilder.OnExecution)
		{
			Name = experimentBuilder.FeatureName;
			_configurationProvider = experimentBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.Experiment;
			_experimentBuilder = experimentBuilder;
		}

		public Task<TResult> ExecuteAsync(TRequest request)
		{
			return ExecuteAsync(request, UserContext.Default(), RequestContext.Default());
		}

		public Task<TResult> ExecuteAsync(TRequest request, UserContext userContext)
		{
			return ExecuteAsync(request, userContext, RequestContext.Default());
		}

		public Task<TResult> ExecuteAsync(TRequest request, RequestContext requestContext)
		{
			return ExecuteAsync(request, UserContext.Default(), requestContext);
		}

		/// <summary>
		/// The request goes only to the chosen delegate; selection uses just the user and request
		/// contexts.
		/// </summary>
		public async Task<TResult> ExecuteAsync(TRequest request, UserContext userContext, RequestContext requestContext)
		{
			var contextBuilder = new FlagExecutionContext.Builder()
				.WithFlagName(Name)
				.WithUserContext(userContext)
				.WithRequestContext(requestContext);
			Func<TRequest, Task<TResult>> action;
			switch (_flagType)
			{
				case FeatureFlagType.OnOff:
					action = SelectOnOffAction(userContext, contextBuilder);
					break;
				case FeatureFlagType.StringVariant:
					action = SelectVariantAction(userContext, contextBuilder);
					break;
				case FeatureFlagType.Experiment:
					action = SelectExperimentAction(userContext, requestContext, contextBuilder);
					break;
				default:
					action = null;
					break;
			}

			// With nothing to run the caller gets default(TResult), which is null for reference
			// types and zero for numeric types, and the hook is not called.
			if (action == null)
				return default(TResult);

			if (_onExecution == null)
			{
				return await action(request).ConfigureAwait(false);
			}
			// If execution stats tracking is enabled (using OnExecution), use stopwatch to track
			// the time taken for the execution of the action.
			var sw = Stopwatch.StartNew();
			try
			{
				// The result is held until the hook has run, so the hook receives the context
				// before the caller receives the value.
				var result = await action(request).ConfigureAwait(false);
				contextBuilder.WithExecutionTimeInMs(sw.ElapsedMilliseconds).WithSuccessfulStatus();
				_onExecution(contextBuilder.ToContext());
				return result;
			}
			catch (Exception e)
			{
				contextBuilder.WithExecutionTimeInMs(sw.ElapsedMilliseconds).WithException(e);
				_onExecution(contextBuilder.ToContext());
				throw;
			}
		}

		/// <summary>
		/// Same fallback rule as the first class: the default variant must be a key of the map, or
		/// the indexer throws.
		/// </summary>
		Func<TRequest, Task<TResult>> SelectVariantAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
		{
			var variant = _configurationProvider.GetVariant(Name, userContext, _defaultVariant);
			if (_variantActions.ContainsKey(variant))
			{
				contextBuilder.WithVariant(variant);
				return _variantActions[variant];
			}

			contextBuilder.WithVariant(_defaultVariant);
			return _variantActions[_defaultVariant];
		}

		Func<TRequest, Task<TResult>> SelectOnOffAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
		{
			var isEnabled = _configurationProvider.IsEnabled(Name, userContext, _defaultBoolean);
			contextBuilder.WithIsEnabled(isEnabled);
			if (isEnabled)
				return _onAction;
			if (_offAction != null)
				return _offAction;
			return null;
		}

		Func<TRequest, Task<TResult>> SelectExperimentAction(UserContext userContext, RequestContext requestContext, FlagExecutionContext.Builder contextBuilder)
		{
			// Same state mapping as the first class, with the delegates typed to take the request.
			var variant = _configurationProvider.GetVariant(Name, userContext, _experimentBuilder.DefaultState.ToString().ToLower());
			contextBuilder.WithVariant(variant);
			ExperimentConfig<Func<TRequest, Task<TResult>>> experimentConfig;
			switch (variant)
			{
				case "running":
					experimentConfig = ExperimentConfig<Func<TRequest, Task<TResult>>>.GetRunningConfig(_experimentBuilder.ControlAction,
						_experimentBuilder.CandidateAction);
					break;
				case "confirming":
					experimentConfig = ExperimentConfig<Func<TRequest, Task<TResult>>>.GetConfirmingConfig(_experimentBuilder.CandidateAction,
						_experimentBuilder.ControlAction);
					break;
				case "successful":
					experimentConfig = ExperimentConfig<Func<TRequest, Task<TResult>>>.GetSuccessfulConfig(_experimentBuilder.CandidateAction);
					break;
				default:
					experimentConfig = ExperimentConfig<Func<TRequest, Task<TResult>>>.GetOffConfig(_experimentBuilder.ControlAction);
					break;
			}

			if (!experimentConfig.IsEnabled)
				return experimentConfig.Control;

			return _experimentBuilder.ExperimentProvider.GetExperimentActionAsync(_experimentBuilder, experimentConfig, requestContext);
		}
	}

	/// <summary>
	/// Version for parameterless delegates that produce a TResult; its logic matches the other two
	/// classes.
	/// </summary>
	public class AsyncFeatureFlag<TResult> : BaseFlag
	{
		Func<Task<TResult>> _onAction;
		Func<Task<TResult>> _offAction;
		ReadOnlyDictionary<string, Func<Task<TResult>>> _variantActions;
		FeatureFlagType _flagType;
		string _defaultVariant;
		bool _defaultBoolean;
		AsyncFeatureExperimentBuilder<TResult> _experimentBuilder;

		public AsyncFeatureFlag(FeatureBuilder<TResult> builder, Func<Task<TResult>> onAction) : base(builder.OnExecution)
		{
			Name = builder.FeatureName;
			_configurationProvider = builder.ConfigurationProvider;
			_flagType = FeatureFlagType.OnOff;
			_onAction = onAction;
			_defaultBoolean = builder.DefaultSwitchValue;
		}

		public AsyncFeatureFlag(AsyncFeatureOffBuilder<TResult> builder, Func<Task<TResult>> onAction) : base(builder.FeatureBuilder.OnExecution)
		{
			Name = builder.FeatureBuilder.FeatureName;
			_configurationProvider = builder.FeatureBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.OnOff;
			_offAction = builder.OffAction;
			_onAction = onAction;
			_defaultBoolean = builder.FeatureBuilder.DefaultSwitchValue;
		}

		public AsyncFeatureFlag(AsyncFeatureVariantBuilder<TResult> variantBuilder, string defaultVariant) : base(variantBuilder.OnExecution)
		{
			Name = variantBuilder.FeatureName;
			_configurationProvider = variantBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.StringVariant;
			_variantActions = variantBuilder.Variants;
			_defaultVariant = defaultVariant;
		}

		public AsyncFeatureFlag(AsyncFeatureExperimentBuilder<TResult> experimentBuilder) : base(experimentBuilder.OnExecution)
		{
			Name = experimentBuilder.FeatureName;
			_configurationProvider = experimentBuilder.ConfigurationProvider;
			_flagType = FeatureFlagType.Experiment;
			_experimentBuilder = experimentBuilder;
		}

		public Task<TResult> ExecuteAsync()
		{
			return ExecuteAsync(UserContext.Default(), RequestContext.Default());
		}

		public Task<TResult> ExecuteAsync(UserContext userContext)
		{
			return ExecuteAsync(userContext, RequestContext.Default());
		}

		public Task<TResult> ExecuteAsync(RequestContext requestContext)
		{
			return ExecuteAsync(UserContext.Default(), requestContext);
		}

		public async Task<TResult> ExecuteAsync(UserContext userContext, RequestContext requestContext)
		{
			var contextBuilder = new FlagExecutionContext.Builder()
				.WithFlagName(Name)
				.WithUserContext(userContext)
				.WithRequestContext(requestContext);
			Func<Task<TResult>> action;
			switch (_flagType)
			{
				case FeatureFlagType.OnOff:
					action = SelectOnOffAction(userContext, contextBuilder);
					break;
				case FeatureFlagType.StringVariant:
					action = SelectVariantAction(userContext, contextBuilder);
					break;
				case FeatureFlagType.Experiment:
					action = SelectExperimentAction(userContext, requestContext, contextBuilder);
					break;
				default:
					action = null;
					break;
			}

			// A skipped call returns default(TResult), so to the caller it looks the same as a
			// delegate that returned the default value.
			if (action == null)
				return default(TResult);

			if (_onExecution == null)
			{
				return await action().ConfigureAwait(false);
			}
			// If execution stats tracking is enabled (using OnExecution), use stopwatch to track
			// the time taken for the execution of the action.
			var sw = Stopwatch.StartNew();
			try
			{
				var result = await action().ConfigureAwait(false);
				contextBuilder.WithExecutionTimeInMs(sw.ElapsedMilliseconds).WithSuccessfulStatus();
				_onExecution(contextBuilder.ToContext());
				return result;
			}
			catch (Exception e)
			{
				contextBuilder.WithExecutionTimeInMs(sw.ElapsedMilliseconds).WithException(e);
				_onExecution(contextBuilder.ToContext());
				throw;
			}
		}

		/// <summary>
		/// The variant is chosen exactly as in the other classes, with the default entry as the
		/// fallback.
		/// </summary>
		Func<Task<TResult>> SelectVariantAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
		{
			var variant = _configurationProvider.GetVariant(Name, userContext, _defaultVariant);
			if (_variantActions.ContainsKey(variant))
			{
				contextBuilder.WithVariant(variant);
				return _variantActions[variant];
			}

			contextBuilder.WithVariant(_defaultVariant);
			return _variantActions[_defaultVariant];
		}

		/// <summary>
		/// The off delegate is optional here too; null means ExecuteAsync returns default(TResult).
		/// </summary>
		Func<Task<TResult>> SelectOnOffAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
		{
			var isEnabled = _configurationProvider.IsEnabled(Name, userContext, _defaultBoolean);
			contextBuilder.WithIsEnabled(isEnabled);
			if (isEnabled)
				return _onAction;
			if (_offAction != null)
				return _offAction;
			return null;
		}

		Func<Task<TResult>> SelectExperimentAction(UserContext userContext, RequestContext requestContext, FlagExecutionContext.Builder contextBuilder)
		{
			var variant = _configurationProvider.GetVariant(Name, userContext, _experimentBuilder.DefaultState.ToString().ToLower());
			contextBuilder.WithVariant(variant);
			ExperimentConfig<Func<Task<TResult>>> experimentConfig;
			switch (variant)
			{
				case "running":
					experimentConfig = ExperimentConfig<Func<Task<TResult>>>.GetRunningConfig(_experimentBuilder.ControlAction,
						_experimentBuilder.CandidateAction);
					break;
				case "confirming":
					experimentConfig = ExperimentConfig<Func<Task<TResult>>>.GetConfirmingConfig(_experimentBuilder.CandidateAction,
						_experimentBuilder.ControlAction);
					break;
				case "successful":
					experimentConfig = ExperimentConfig<Func<Task<TResult>>>.GetSuccessfulConfig(_experimentBuilder.CandidateAction);
					break;
				default:
					experimentConfig = ExperimentConfig<Func<Task<TResult>>>.GetOffConfig(_experimentBuilder.ControlAction);
					break;
			}

			if (!experimentConfig.IsEnabled)
				return experimentConfig.Control;

			// The delegate the provider returns is not invoked here; the caller awaits it.
			return _experimentBuilder.ExperimentProvider.GetExperimentActionAsync(_experimentBuilder, experimentConfig, requestContext);
		}
	}
}
