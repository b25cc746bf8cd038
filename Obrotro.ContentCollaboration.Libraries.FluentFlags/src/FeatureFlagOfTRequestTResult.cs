/*
 * Picks one Func<TRequest, TResult> by configuration and returns its result for the given request,
 * mirroring the parameterless flag. The constructors set the flag kind (on/off, string variant or
 * experiment) and the matching readonly fields. Execute builds an execution context and lets one
 * selector choose the function. It then calls that function with the request, timing the call and
 * reporting it when a callback exists. The request reaches only the chosen function and never the
 * choice itself. A call that selects nothing yields default(TResult).
 */
using System;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Enums;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using FeatureVariantBuilder = Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder.FeatureVariantBuilder;
using System.Diagnostics;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    public class FeatureFlag<TRequest, TResult> : BaseFlag
    {
        /// <summary>
        /// Read only on the on/off path, when the provider reports the flag enabled.
        /// </summary>
        private readonly Func<TRequest, TResult> _onAction;
        /// <summary>
        /// Assigned only by the FeatureOffBuilder constructor and null otherwise, so a disabled
        /// flag without an off function selects nothing and Execute returns default(TResult).
        /// </summary>
        private readonly Func<TRequest, TResult> _offAction;
        /// <summary>
        /// Filled only by the variant constructor; the default variant must be one of its keys,
        /// because that key is looked up whenever the provider's answer is missing from the map.
        /// </summary>
        private readonly System.Collections.ObjectModel.ReadOnlyDictionary<string, Func<TRequest, TResult>> _variantActions;
        /// <summary>
        /// Chosen by the constructor that ran; it decides which selector Execute calls and so which
        /// other fields are read.
        /// </summary>
        private readonly FeatureFlagType _flagType;
        private readonly string _defaultVariant;
        private readonly bool _defaultBoolean;
        /// <summary>
        /// Held whole, so the experiment path can read DefaultState, both functions and
        /// ExperimentProvider on each call.
        /// </summary>
        private readonly FeatureExperimentBuilder<TRequest, TResult> _experimentBuilder;
        /// <summary>
        /// Static fluent entry points; each returns a new builder that starts from the feature name
        /// alone.
        /// </summary>
        public static FeatureBuilder<TRequest, TResult> Switch(string featureName)
        {
            return new FeatureBuilder<TRequest, TResult>(featureName);
        }

        public static InitialFeatureVariantBuilder<TRequest, TResult> SwitchMultiple(string featureName)
        {
            return new InitialFeatureVariantBuilder<TRequest, TResult>(featureName);
        }

        public static FeatureExperimentBuilder<TRequest, TResult> SwitchExperiment(string featureName)
        {
            return new FeatureExperimentBuilder<TRequest, TResult>(featureName);
        }

        /// <summary>
        /// Returns the async builder type; this class itself offers only the synchronous Execute.
        /// </summary>
        public static AsyncFeatureExperimentBuilder<TRequest, TResult> SwitchExperimentAsync(string featureName)
        {
            return new AsyncFeatureExperimentBuilder<TRequest, TResult>(featureName);
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type ON/OFF
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="onAction"></param>
        public FeatureFlag(FeatureBuilder<TRequest, TResult> builder, Func<TRequest, TResult> onAction) : base(builder.OnExecution)
        {
            Name = builder.FeatureName;
            _configurationProvider = builder.ConfigurationProvider;
            _flagType = FeatureFlagType.OnOff;
            _onAction = onAction;
            _defaultBoolean = builder.DefaultSwitchValue;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type ON/OFF
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="onAction"></param>
        public FeatureFlag(FeatureOffBuilder<TRequest, TResult> builder, Func<TRequest, TResult> onAction) : base(builder.FeatureBuilder.OnExecution)
        {
            // The off builder wraps the earlier on/off builder, so the name, provider, callback
            // and default come from its FeatureBuilder property, and only the off function comes
            // from the wrapper itself.
            Name = builder.FeatureBuilder.FeatureName;
            _configurationProvider = builder.FeatureBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.OnOff;
            _offAction = builder.OffAction;
            _onAction = onAction;
            _defaultBoolean = builder.FeatureBuilder.DefaultSwitchValue;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type VARIANT
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="defaultVariant"></param>
        public FeatureFlag(Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder.FeatureVariantBuilder<TRequest, TResult> builder, string defaultVariant) : base(builder.OnExecution)
        {
            Name = builder.FeatureName;
            _configurationProvider = builder.ConfigurationProvider;
            _flagType = FeatureFlagType.StringVariant;
            _variantActions = builder.Variants;
            // This name is both the provider's fallback and the key used when the provider's
            // answer is not in the map.
            _defaultVariant = defaultVariant;
        }


        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type FeatureFlaggedExperiment
        /// </summary>
        /// <param name="experimentBuilder"></param>
        public FeatureFlag(FeatureExperimentBuilder<TRequest, TResult> experimentBuilder) : base(experimentBuilder.OnExecution)
        {
            Name = experimentBuilder.FeatureName;
            _configurationProvider = experimentBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.Experiment;
            _experimentBuilder = experimentBuilder;
        }

        /// <summary>
        /// The shorter overloads supply Default() contexts for whatever the caller omits and
        /// forward to the full Execute.
        /// </summary>
        public TResult Execute(TRequest request)
        {
            return Execute(request, UserContext.Default(), RequestContext.Default());
        }

        public TResult Execute(TRequest request, UserContext userContext)
        {
            return Execute(request, userContext, RequestContext.Default());
        }

        public TResult Execute(TRequest request, RequestContext requestContext)
        {
            return Execute(request, UserContext.Default(), requestContext);
        }

        /// <summary>
        /// The method used to determine the feature to use, and execute the same
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userContext"></param>
        /// <param name="requestContext"></param>
        public TResult Execute(TRequest request, UserContext userContext, RequestContext requestContext)
        {
            // The flag name and both contexts go onto the builder first, so the context passed to
            // the callback holds them whichever selector runs; the selectors add the chosen
            // variant or switch state.
            FlagExecutionContext.Builder contextBuilder = new FlagExecutionContext.Builder()
                .WithFlagName(Name)
                .WithUserContext(userContext)
                .WithRequestContext(requestContext);

            Func<TRequest, TResult> function;

            switch (_flagType)
            {
                case FeatureFlagType.OnOff:
                    function = SelectOnOffAction(userContext, contextBuilder);
                    break;
                case FeatureFlagType.StringVariant:
                    function = SelectVariantAction(userContext, contextBuilder);
                    break;
                case FeatureFlagType.Experiment:
                    function = SelectExperimentAction(userContext, requestContext, contextBuilder);
                    break;
                // A flag type not listed above selects nothing.
                default:
                    function = null;
                    break;
            }

            if (function == null)
            {
                // With no function selected, the request is ignored and no callback fires; the
                // caller gets default(TResult), for example null for a reference type or 0 for
                // int.
                return default(TResult);
            }

            // Without a callback the function is called untimed, and exceptions pass straight
            // through.
            if (_onExecution == null)
            {
                return function(request);
            }

            var stopwatch = Stopwatch.StartNew();
            try
            {
                TResult result = function(request);
                // Elapsed time is taken right after the function returns, so it excludes the
                // callback.
                contextBuilder.WithExecutionTimeInMs(stopwatch.ElapsedMilliseconds);
                contextBuilder.WithSuccessfulStatus();
                _onExecution(contextBuilder.ToContext());
                return result;
            }
            catch (Exception exception)
            {
                // On failure the elapsed time and the exception are reported first, and the bare
                // throw then rethrows the original exception with its stack trace intact.
                contextBuilder.WithExecutionTimeInMs(stopwatch.ElapsedMilliseconds);
                contextBuilder.WithException(exception);
                _onExecution(contextBuilder.ToContext());
                throw;
            }
        }

        /// <summary>
        /// Falls back to the default variant when the provider names one the map lacks. For
        /// example, with keys "v1" and "v2" and default "v1", an answer of "v3" records and returns
        /// "v1". If the default itself is absent, the indexer throws KeyNotFoundException.
        /// </summary>
        private Func<TRequest, TResult> SelectVariantAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            string variant = _configurationProvider.GetVariant(Name, userContext, _defaultVariant);
            Func<TRequest, TResult> variantAction;

            if (_variantActions.ContainsKey(variant))
            {
                contextBuilder.WithVariant(variant);
                variantAction = _variantActions[variant];
            }
            else
            {
                contextBuilder.WithVariant(_defaultVariant);
                variantAction = _variantActions[_defaultVariant];
            }

            return variantAction;
        }

        /// <summary>
        /// Records the switch state and returns the matching function; the off function may be
        /// null.
        /// </summary>
        private Func<TRequest, TResult> SelectOnOffAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            bool isEnabled = _configurationProvider.IsEnabled(Name, userContext, _defaultBoolean);
            contextBuilder.WithIsEnabled(isEnabled);
            return isEnabled ? _onAction : _offAction;
        }

        private Func<TRequest, TResult> SelectExperimentAction(UserContext userContext, RequestContext requestContext, FlagExecutionContext.Builder contextBuilder)
        {
            // The experiment state comes back as a string, with DefaultState's text lower-cased as
            // the fallback so that it can match the cases below.
            string variant = _configurationProvider.GetVariant(Name, userContext, _experimentBuilder.DefaultState.ToString().ToLower());
            // The raw string is recorded even when it lands in the default branch.
            contextBuilder.WithVariant(variant);
            ExperimentConfig<Func<TRequest, TResult>> experimentConfig;
            // Matching is exact and case-sensitive, so "Confirming" or any unknown text takes the
            // default branch: the off config around the control function.
            switch (variant)
            {
                case "running":
                    experimentConfig = ExperimentConfig<Func<TRequest, TResult>>.GetRunningConfig(
                        control: _experimentBuilder.ControlAction,
                        candidate: _experimentBuilder.CandidateAction);
                    break;
                case "confirming":
                    // In the confirming state the roles swap: the candidate becomes control and
                    // the original control becomes candidate.
                    experimentConfig = ExperimentConfig<Func<TRequest, TResult>>.GetConfirmingConfig(
                        control: _experimentBuilder.CandidateAction,
                        candidate: _experimentBuilder.ControlAction);
                    break;
                case "successful":
                    // A successful experiment keeps only the candidate, passed as the control.
                    experimentConfig = ExperimentConfig<Func<TRequest, TResult>>.GetSuccessfulConfig(
                        control: _experimentBuilder.CandidateAction);
                    break;
                default:
                    experimentConfig = ExperimentConfig<Func<TRequest, TResult>>.GetOffConfig(
                        control: _experimentBuilder.ControlAction);
                    break;
            }

            // If the config is enabled, the builder's experiment provider picks the function,
            // receiving the builder, the config and the request context. Otherwise the config's
            // Control is returned without calling the provider.
            return experimentConfig.IsEnabled
                ? _experimentBuilder.ExperimentProvider.GetExperimentAction(
                    control: _experimentBuilder,
                    experimentConfig: experimentConfig,
                    requestContext: requestContext)
                : experimentConfig.Control;
        }
    }
}
