/*
 * Chooses and evaluates a Func<TResult> by configuration. It also supports two numeric kinds,
 * where the configured int or float, converted to TResult, is itself the result. Each constructor
 * fixes one of five flag kinds and stores only the fields that kind needs. Execute builds an
 * execution context and routes to the matching selector, which asks the provider and records its
 * choice on that context. Execute then calls the returned function, timing it and reporting to the
 * callback when one exists, and returns default(TResult) when nothing was selected.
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
    public class FeatureFlag<TResult> : BaseFlag
    {
        /// <summary>
        /// Returned when the provider reports the on/off flag enabled.
        /// </summary>
        private Func<TResult> _onAction;
        /// <summary>
        /// Set only when the flag is built through FeatureOffBuilder; null otherwise, so a disabled
        /// flag then yields default(TResult).
        /// </summary>
        private Func<TResult> _offAction;
        /// <summary>
        /// Filled only by the variant constructor, and it must hold _defaultVariant as a key.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyDictionary<string, Func<TResult>> _variantActions;
        /// <summary>
        /// Set by the constructor and read by Execute to pick exactly one selector.
        /// </summary>
        private FeatureFlagType _flagType;
        private string _defaultVariant;
        /// <summary>
        /// Fallback handed to GetInt on the NumericVariant path.
        /// </summary>
        private int _defaultNumeric;
        /// <summary>
        /// Fallback handed to GetFloat on the FloatNumericVariant path.
        /// </summary>
        private float _defaultFloatNumeric;
        private bool _defaultBoolean;
        /// <summary>
        /// Kept whole for the experiment path, which reads its state default, both functions and
        /// its provider on every call.
        /// </summary>
        private FeatureExperimentBuilder<TResult> _experimentBuilder;
        /// <summary>
        /// Static fluent entry points; each returns a new builder seeded only with the feature
        /// name.
        /// </summary>
        public static FeatureBuilder<TResult> Switch(string featureName)
        {
            return new FeatureBuilder<TResult>(featureName);
        }

        public static InitialFeatureVariantBuilder<TResult> SwitchMultiple(string featureName)
        {
            return new InitialFeatureVariantBuilder<TResult>(featureName);
        }

        /// <summary>
        /// Numeric and FloatNumeric hand out the builder types that the NumericVariant and
        /// FloatNumericVariant constructors below accept.
        /// </summary>
        public static FeatureNumericBuilder<TResult> Numeric(string featureName)
        {
            return new FeatureNumericBuilder<TResult>(featureName);
        }

        public static FeatureFloatNumericBuilder<TResult> FloatNumeric(string featureName)
        {
            return new FeatureFloatNumericBuilder<TResult>(featureName);
        }

        public static FeatureExperimentBuilder<TResult> SwitchExperiment(string featureName)
        {
            return new FeatureExperimentBuilder<TResult>(featureName);
        }

        public static AsyncFeatureExperimentBuilder<TResult> SwitchExperimentAsync(string featureName)
        {
            return new AsyncFeatureExperimentBuilder<TResult>(featureName);
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type ON/OFF
        /// </summary>
        /// <param name="builder"></param>
        /// <param name="onAction"></param>
        public FeatureFlag(FeatureBuilder<TResult> builder, Func<TResult> onAction) : base(builder.OnExecution)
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
        public FeatureFlag(FeatureOffBuilder<TResult> builder, Func<TResult> onAction) : base(builder.FeatureBuilder.OnExecution)
        {
            // The off builder wraps the on/off builder, so everything except the off function is
            // read from its FeatureBuilder property.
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
        /// <param name="variantBuilder"></param>
        /// <param name="defaultVariant"></param>
        public FeatureFlag(Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.VariantBuilder.FeatureVariantBuilder<TResult> variantBuilder, string defaultVariant) : base(variantBuilder.OnExecution)
        {
            Name = variantBuilder.FeatureName;
            _configurationProvider = variantBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.StringVariant;
            _variantActions = variantBuilder.Variants;
            // The default variant is both the provider's fallback and the key used when the
            // provider's answer is not in the map.
            _defaultVariant = defaultVariant;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type VARIANT
        /// </summary>
        /// <param name="numericBuilder"></param>
        /// <param name="defaultNumeric"></param>
        public FeatureFlag(FeatureNumericBuilder<TResult> numericBuilder, int defaultNumeric)
            : base(numericBuilder.OnExecution)
        {
            // Only the name, provider and fallback number are kept; no function is stored, because
            // SelectNumericVariant builds one from the configured number on each call.
            Name = numericBuilder.FeatureName;
            _configurationProvider = numericBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.NumericVariant;
            _defaultNumeric = defaultNumeric;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type VARIANT
        /// </summary>
        /// <param name="numericBuilder"></param>
        /// <param name="defaultNumeric"></param>
        public FeatureFlag(FeatureNumericBuilder numericBuilder, int defaultNumeric)
            : base(numericBuilder.OnExecution)
        {
            // Also accepts the non-generic numeric builder, storing the same fields as the generic
            // overload.
            Name = numericBuilder.FeatureName;
            _configurationProvider = numericBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.NumericVariant;
            _defaultNumeric = defaultNumeric;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type VARIANT
        /// </summary>
        /// <param name="floatNumericBuilder"></param>
        /// <param name="defaultFloatNumeric"></param>
        public FeatureFlag(FeatureFloatNumericBuilder<TResult> floatNumericBuilder, float defaultFloatNumeric)
            : base(floatNumericBuilder.OnExecution)
        {
            // Float counterpart: only the name, provider and fallback float are kept, for use by
            // SelectFloatNumericVariant.
            Name = floatNumericBuilder.FeatureName;
            _configurationProvider = floatNumericBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.FloatNumericVariant;
            _defaultFloatNumeric = defaultFloatNumeric;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type VARIANT
        /// </summary>
        /// <param name="numericBuilder"></param>
        /// <param name="defaultFloatNumeric"></param>
        public FeatureFlag(FeatureFloatNumericBuilder numericBuilder, float defaultFloatNumeric)
            : base(numericBuilder.OnExecution)
        {
            // Same fields as the generic float overload, but taken from the non-generic builder.
            Name = numericBuilder.FeatureName;
            _configurationProvider = numericBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.FloatNumericVariant;
            _defaultFloatNumeric = defaultFloatNumeric;
        }

        /// <summary>
        /// The constructor used when creating a new instance of FeatureFlag of type FeatureFlaggedExperiment
        /// </summary>
        /// <param name="experimentBuilder"></param>
        public FeatureFlag(FeatureExperimentBuilder<TResult> experimentBuilder) : base(experimentBuilder.OnExecution)
        {
            Name = experimentBuilder.FeatureName;
            _configurationProvider = experimentBuilder.ConfigurationProvider;
            _flagType = FeatureFlagType.Experiment;
            _experimentBuilder = experimentBuilder;
        }

        /// <summary>
        /// The shorter overloads fill an omitted context with its Default() instance and forward to
        /// the two-context Execute.
        /// </summary>
        public TResult Execute()
        {
            return Execute(UserContext.Default(), RequestContext.Default());
        }

        public TResult Execute(UserContext userContext)
        {
            return Execute(userContext, RequestContext.Default());
        }

        public TResult Execute(RequestContext requestContext)
        {
            return Execute(UserContext.Default(), requestContext);
        }

        /// <summary>
        /// The method used to determine the feature to use, and execute the same
        /// </summary>
        /// <param name="userContext"></param>
        public TResult Execute(UserContext userContext, RequestContext requestContext)
        {
            // The flag name and both contexts are set first, so the callback's context holds them
            // whichever selector runs; each selector adds its chosen variant, switch state or
            // number.
            FlagExecutionContext.Builder contextBuilder = new FlagExecutionContext.Builder()
                .WithFlagName(Name)
                .WithUserContext(userContext)
                .WithRequestContext(requestContext);

            Func<TResult> function;

            switch (_flagType)
            {
                case FeatureFlagType.OnOff:
                    function = SelectOnOffAction(userContext, contextBuilder);
                    break;
                case FeatureFlagType.StringVariant:
                    function = SelectVariantAction(userContext, contextBuilder);
                    break;
                case FeatureFlagType.NumericVariant:
                    function = SelectNumericVariant(userContext, contextBuilder);
                    break;
                case FeatureFlagType.FloatNumericVariant:
                    function = SelectFloatNumericVariant(userContext, contextBuilder);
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
                // When nothing is selected, nothing runs and no callback fires; the caller gets
                // default(TResult), such as null or 0.
                return default(TResult);
            }

            // Without a callback the function runs untimed, and exceptions propagate unrecorded.
            if (_onExecution == null)
            {
                return function();
            }

            var stopwatch = Stopwatch.StartNew();
            try
            {
                // For the numeric kinds, this call performs the Convert.ChangeType step, so a
                // failed conversion is caught below and reported like any other failure.
                TResult result = function();
                contextBuilder.WithExecutionTimeInMs(stopwatch.ElapsedMilliseconds);
                contextBuilder.WithSuccessfulStatus();
                _onExecution(contextBuilder.ToContext());
                return result;
            }
            catch (Exception exception)
            {
                // The failure's time and exception are reported before the bare throw rethrows the
                // original exception with its stack trace.
                contextBuilder.WithExecutionTimeInMs(stopwatch.ElapsedMilliseconds);
                contextBuilder.WithException(exception);
                _onExecution(contextBuilder.ToContext());
                throw;
            }
        }

        /// <summary>
        /// Reads an int from the provider; GetInt takes the fallback before the user context,
        /// unlike GetVariant. The number is recorded, then captured in a function that converts it
        /// to TResult only when Execute calls it. For example, 7 becomes 7L for long and "7" for
        /// string. With TResult byte, 300 throws OverflowException, and a type Convert cannot reach
        /// throws InvalidCastException.
        /// </summary>
        private Func<TResult> SelectNumericVariant(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            int assignedNumber = _configurationProvider.GetInt(Name, _defaultNumeric, userContext);
            contextBuilder.WithNumericVariant(assignedNumber);
            return () => (TResult)Convert.ChangeType(assignedNumber, typeof(TResult));
        }

        /// <summary>
        /// Float version of the numeric path. An integer target rounds to the nearest whole number,
        /// so 2.7 with TResult int gives 3, while a double target takes the float's exact binary
        /// value, about 2.7000000477.
        /// </summary>
        private Func<TResult> SelectFloatNumericVariant(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            float assignedNumber = _configurationProvider.GetFloat(Name, _defaultFloatNumeric, userContext);
            contextBuilder.WithFloatNumericVariant(assignedNumber);
            return () => (TResult)Convert.ChangeType(assignedNumber, typeof(TResult));
        }

        /// <summary>
        /// Falls back to the default when the provider's answer is not a key. With keys "x" and "y"
        /// and default "x", an answer of "z" records and returns "x". A default missing from the
        /// map makes the indexer throw KeyNotFoundException.
        /// </summary>
        private Func<TResult> SelectVariantAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            string variant = _configurationProvider.GetVariant(Name, userContext, _defaultVariant);
            Func<TResult> variantAction;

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
        /// Records the switch state and returns the on or off function; the latter may be null.
        /// </summary>
        private Func<TResult> SelectOnOffAction(UserContext userContext, FlagExecutionContext.Builder contextBuilder)
        {
            bool isEnabled = _configurationProvider.IsEnabled(Name, userContext, _defaultBoolean);
            contextBuilder.WithIsEnabled(isEnabled);
            return isEnabled ? _onAction : _offAction;
        }

        private Func<TResult> SelectExperimentAction(UserContext userContext, RequestContext requestContext, FlagExecutionContext.Builder contextBuilder)
        {
            // The state string falls back to DefaultState's text lower-cased, so that it can match
            // the lower-case cases below.
            string variant = _configurationProvider.GetVariant(
                Name,
                userContext,
                _experimentBuilder.DefaultState.ToString().ToLower());

            // The raw string is recorded even when the default branch handles it.
            contextBuilder.WithVariant(variant);
            ExperimentConfig<Func<TResult>> experimentConfig;
            // Matching is exact and case-sensitive; any other text, including mixed-case names,
            // takes the off config around the control function.
            switch (variant)
            {
                case "running":
                    experimentConfig = ExperimentConfig<Func<TResult>>.GetRunningConfig(
                        control: _experimentBuilder.ControlAction,
                        candidate: _experimentBuilder.CandidateAction);
                    break;
                case "confirming":
                    // Confirming swaps the roles: the candidate is passed as control and the
                    // original control as candidate.
                    experimentConfig = ExperimentConfig<Func<TResult>>.GetConfirmingConfig(
                        control: _experimentBuilder.CandidateAction,
                        candidate: _experimentBuilder.ControlAction);
                    break;
                case "successful":
                    // Once successful, only the candidate remains, in the control position.
                    experimentConfig = ExperimentConfig<Func<TResult>>.GetSuccessfulConfig(
                        control: _experimentBuilder.CandidateAction);
                    break;
                default:
                    experimentConfig = ExperimentConfig<Func<TResult>>.GetOffConfig(
                        control: _experimentBuilder.ControlAction);
                    break;
            }

            // An enabled config lets the builder's experiment provider choose, given the builder,
            // the config and the request context. Otherwise the config's Control is returned
            // directly.
            return experimentConfig.IsEnabled
                ? _experimentBuilder.ExperimentProvider.GetExperimentAction(
                    control: _experimentBuilder,
                    experimentConfig: experimentConfig,
                    requestContext: requestContext)
                : experimentConfig.Control;
        }
    }
}
