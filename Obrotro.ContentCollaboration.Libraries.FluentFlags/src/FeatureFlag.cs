/*
 * Runs one of several caller-supplied parameterless actions, chosen at call time from
 * configuration looked up by the flag's name and the user context. Each constructor fixes the
 * flag's kind (on/off, string variant or experiment) from the builder it receives. Execute
 * switches on that kind to one private selector, which asks the configuration provider and records
 * its choice on a shared execution-context builder. The chosen action then runs, and it is timed
 * and reported when an execution callback was given. The static methods are the fluent entry
 * points that hand out builders.
 */
using System;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Enums;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.FloatNumericBuilder;
using FeatureVariantBuilder = Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder.FeatureVariantBuilder;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.NumericBuilder;
using System.Diagnostics;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags
{
    public class FeatureFlag : BaseFlag
    {
        /// <summary>
        /// Chosen when the provider reports the flag enabled; both on/off constructors set it.
        /// </summary>
        private Action _onAction;
        /// <summary>
        /// Set only by the FeatureOffBuilder constructor and null otherwise, so a disabled flag
        /// built from a plain FeatureBuilder selects nothing and Execute returns without running
        /// anything.
        /// </summary>
        private Action _offAction;
        /// <summary>
        /// Variant-name-to-action map, filled only by the variant constructor and read only on the
        /// StringVariant path; it must contain _defaultVariant as a key, since that key is the
        /// fallback lookup.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyDictionary<string, Action> _variantActions;
        /// <summary>
        /// Fixed by whichever constructor ran, and decides which of the other fields Execute reads.
        /// </summary>
        private FeatureFlagType _flagType;
        private string _defaultVariant;
        /// <summary>
        /// Passed to IsEnabled as its default argument on the on/off path.
        /// </summary>
        private bool _defaultBoolean;
        /// <summary>
        /// Kept whole for the experiment path, which reads its default state, both actions and its
        /// experiment provider on every call.
        /// </summary>
        private FeatureExperimentBuilder _experimentBuilder;

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type ON/OFF
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="onAction"></param>
        public FeatureFlag(FeatureBuilder builder, Action onAction) : base(builder.OnExecution)
        {
            // Name is the key that every configuration lookup in the selectors uses.
            Name = builder.FeatureName;
            _configurationProvider = builder.ConfigurationProvider;
            _onAction = onAction;
            _flagType = FeatureFlagType.OnOff;
            _defaultBoolean = builder.DefaultSwitchValue;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type ON/OFF
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="onAction"></param>
        public FeatureFlag(FeatureOffBuilder builder, Action onAction) : base(builder.FeatureBuilder.OnExecution)
        {
            // The off builder wraps the earlier on/off builder, so the name, provider, callback
            // and default come from its FeatureBuilder property, and only the off action comes
            // from the wrapper.
            Name = builder.FeatureBuilder.FeatureName;
            _configurationProvider = builder.FeatureBuilder.ConfigurationProvider;
            _offAction = builder.OffAction;
            _onAction = onAction;
            _flagType = FeatureFlagType.OnOff;
            _defaultBoolean = builder.FeatureBuilder.DefaultSwitchValue;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type VARIANT
        /// </summary>
        /// <param name="variantBuilder"></param>
        /// <param name="defaultVariant"></param>
        public FeatureFlag(FeatureVariantBuilder variantBuilder, string defaultVariant) : base(variantBuilder.OnExecution)
        {
            Name = variantBuilder.FeatureName;
            _configurationProvider = variantBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.StringVariant;
            _variantActions = variantBuilder.Variants;
            // The default variant serves twice: as the fallback passed to the provider, and as the
            // key looked up when the provider returns a name the map lacks.
            _defaultVariant = defaultVariant;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type EXPERIMENT
        /// </summary>
        /// <param name="experimentBuilder"></param>
        public FeatureFlag(FeatureExperimentBuilder experimentBuilder) : base(experimentBuilder.OnExecution)
        {
            Name = experimentBuilder.FeatureName;
            _configurationProvider = experimentBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.Experiment;
            _experimentBuilder = experimentBuilder;
        }

        /// <summary>
        /// The shorter overloads fill any missing context with its Default() instance, so every
        /// call ends in the two-context Execute.
        /// </summary>
        public void Execute()
        {
            Execute(UserContext.Default(), RequestContext.Default());
        }

        public void Execute(UserContext userContext)
        {
            Execute(userContext, RequestContext.Default());
        }

        public void Execute(RequestContext requestContext)
        {
            Execute(UserContext.Default(), requestContext);
        }

        /// <summary>
        /// The method used to determine the feature to use, and execute the same
        /// </summary>
        /// <param name="userContext"></param>
        public void Execute(UserContext userContext, RequestContext requestContext)
        {
            // The name and both contexts are recorded before selection, so the context sent to the
            // callback carries them whichever branch runs; the selectors then add the chosen
            // variant or switch state to this same builder.
            FlagExecutionContext.Builder contextBuilder = new FlagExecutionContext.Builder()
                .WithFlagName(Name)
                .WithUserContext(userContext)
                .WithRequestContext(requestContext);

            // Stays null for a flag type the switch does not handle, and on the on/off path when
            // the flag is disabled and has no off action.
            Action action = null;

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
            }

            // When nothing was selected, nothing runs and the callback does not fire.
            if (action == null)
            {
                return;
            }

            // Without a callback the action runs untimed, and any exception propagates unrecorded.
            if (_onExecution == null)
            {
                action();
                return;
            }

            var stopwatch = Stopwatch.StartNew();
            try
            {
                action();
                // Elapsed time is read right after the action returns, so it covers the action and
                // not the callback.
                contextBuilder.WithExecutionTimeInMs(stopwatch.ElapsedMilliseconds);
                contextBuilder.WithSuccessfulStatus();
                _onExecution(contextBuilder.ToContext());
            }
            catch (Exception exception)
            {
                // On failure the time and exception are reported first; the bare throw then
                // rethrows the same exception with its original stack trace.
                contextBuilder.WithExecutionTimeInMs(stopwatch.ElapsedMilliseconds);
                contextBuilder.WithException(exception);
                _onExecution(contextBuilder.ToContext());
                throw;
            }
        }

        /// <summary>
        /// Falls back to the default when the provider's answer is not a key. For example, with
        /// keys "a" and "b" and default "a", an answer of "c" records "a" and returns its action,
        /// so the recorded variant is the one that ran. If the default itself is not a key, the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        private Action SelectVariantAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            string variant = _configurationProvider.GetVariant(Name, userContext, _defaultVariant);
            Action variantAction;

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
        /// Records the switch state, then returns the on action or the off action, which may be
        /// null.
        /// </summary>
        private Action SelectOnOffAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            bool isEnabled = _configurationProvider.IsEnabled(Name, userContext, _defaultBoolean);
            contextBuilder.WithIsEnabled(isEnabled);
            return isEnabled ? _onAction : _offAction;
        }

        private Action SelectExperimentAction(
            UserContext userContext,
            RequestContext requestContext,
            FlagExecutionContext.Builder contextBuilder)
        {
            // The experiment state arrives as a string; its fallback is the builder's DefaultState
            // text lower-cased, so that it can match the lower-case cases below.
            string variant = _configurationProvider.GetVariant(
                Name,
                userContext,
                _experimentBuilder.DefaultState.ToString().ToLower());

            // The raw string is recorded even when it falls through to the default branch.
            contextBuilder.WithVariant(variant);
            ExperimentConfig<Action> experimentConfig;
            // Matching is exact and case-sensitive, so "Running" or any unknown text takes the
            // default branch: the off config built around the control action.
            switch (variant)
            {
                case "running":
                    experimentConfig = ExperimentConfig<Action>.GetRunningConfig(
                        control: _experimentBuilder.ControlAction,
                        candidate: _experimentBuilder.CandidateAction);
                    break;
                case "confirming":
                    // In the confirming state the roles swap: the candidate goes in as control and
                    // the original control goes in as candidate.
                    experimentConfig = ExperimentConfig<Action>.GetConfirmingConfig(
                        control: _experimentBuilder.CandidateAction,
                        candidate: _experimentBuilder.ControlAction);
                    break;
                case "successful":
                    // Once successful, only the candidate is passed, in the control position.
                    experimentConfig = ExperimentConfig<Action>.GetSuccessfulConfig(
                        control: _experimentBuilder.CandidateAction);
                    break;
                default:
                    experimentConfig = ExperimentConfig<Action>.GetOffConfig(
                        control: _experimentBuilder.ControlAction);
                    break;
            }

            // An enabled config hands the choice to the builder's experiment provider, together
            // with the builder, the config and the request context. Otherwise the config's Control
            // is returned with no provider call.
            return experimentConfig.IsEnabled
                ? _experimentBuilder.ExperimentProvider.GetExperimentAction(
                    control: _experimentBuilder,
                    experimentConfig: experimentConfig,
                    requestContext: requestContext)
                : experimentConfig.Control;
        }

        /// <summary>
        /// Fluent entry points; each call returns a new builder that holds only the feature name.
        /// </summary>
        public static FeatureBuilder Switch(string featureName)
        {
            return new FeatureBuilder(featureName);
        }

        public static InitialFeatureVariantBuilder SwitchMultiple(string featureName)
        {
            return new InitialFeatureVariantBuilder(featureName);
        }

        public static FeatureNumericBuilder Numeric(string featureName)
        {
            return new FeatureNumericBuilder(featureName);
        }

        public static FeatureFloatNumericBuilder FloatNumeric(string featureName)
        {
            return new FeatureFloatNumericBuilder(featureName);
        }

        public static FeatureExperimentBuilder SwitchExperiment(string featureName)
        {
            return new FeatureExperimentBuilder(featureName);
        }

        /// <summary>
        /// Hands out the async builder type; this class itself has only the synchronous Execute.
        /// </summary>
        public static AsyncFeatureExperimentBuilder SwitchExperimentAsync(string featureName)
        {
            return new AsyncFeatureExperimentBuilder(featureName);
        }
    }
}
