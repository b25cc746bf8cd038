/*
 * Fluent builders that set up an asynchronous experiment comparing a control delegate with a
 * candidate delegate. There is one form for actions with no result and one for actions that return
 * TResult. Each With, Use or Try method records one setting on the shared base state and returns
 * the same builder for chaining. Several of them first pass the current value and the method name
 * to FeatureExperimentBuildValidator.MultipleValidation. Build must come last: it calls
 * SetDefaults, then BuildValidation on the finished builder, and only then passes the builder to
 * the flag constructor.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder.Internal;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using System;
using System.Threading.Tasks;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder
{
    /// <summary>
    /// The result type argument is bool for the no-result form, so the Match delegate compares two
    /// bool values plus the experiment context.
    /// </summary>
    public class AsyncFeatureExperimentBuilder : BaseFeatureExperimentBuilder<Func<Task>, bool>
    {
        public AsyncFeatureExperimentBuilder(string featureName) : base(featureName)
        {

        }

        public AsyncFeatureExperimentBuilder MatchingBy(Func<bool, bool, IExperimentContext, bool> match)
        {
            // The existing Match and the method name go to the validator before the new delegate
            // replaces it, so a repeated call is examined there rather than silently overwriting.
            FeatureExperimentBuildValidator.MultipleValidation(Match, "MatchingBy");

            Match = match;

            return this;
        }

        /// <summary>
        /// No validation runs here, so a later call simply replaces the earlier state.
        /// </summary>
        public AsyncFeatureExperimentBuilder WithDefaultState(ExperimentState defaultState)
        {
            DefaultState = defaultState;

            return this;
        }

        public AsyncFeatureExperimentBuilder WithExperimentName(string experimentName)
        {
            // The name is validated before the repeat check, and the stored name is trimmed, so "
            // exp " is kept as "exp".
            FeatureExperimentBuildValidator.NullOrWhiteSpaceValidation(experimentName, nameof(experimentName));
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentName, "WithExperimentName");

            ExperimentName = experimentName.Trim();

            return this;
        }

        public AsyncFeatureExperimentBuilder WithExperimentProvider(IExperimentProvider experimentProvider)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentProvider, "WithExperimentProvider");

            ExperimentProvider = experimentProvider;

            return this;
        }
        
        /// <summary>
        /// Repeated calls replace the callback; unlike the provider, it has no single-assignment
        /// guard.
        /// </summary>
        public AsyncFeatureExperimentBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        /// <summary>
        /// Goes through SetProvider, so a null provider or a second provider throws.
        /// </summary>
        public AsyncFeatureExperimentBuilder WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }

        /// <summary>
        /// The publisher is stored without checks and is replaced by any later call.
        /// </summary>
        public AsyncFeatureExperimentBuilder WithResultPublisher(IExperimentResultPublisher resultPublisher)
        {
            ResultPublisher = resultPublisher;

            return this;
        }

        /// <summary>
        /// The validator receives the delegate already stored before this one overwrites it.
        /// </summary>
        public AsyncFeatureExperimentBuilder TryCandidate(Func<Task> candidate)
        {
            FeatureExperimentBuildValidator.MultipleValidation(CandidateAction, "TryCandidate");
            CandidateAction = candidate;

            return this;
        }

        public AsyncFeatureExperimentBuilder UseControl(Func<Task> control)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ControlAction, "UseControl");
            ControlAction = control;

            return this;
        }

        /// <summary>
        /// SetDefaults runs before BuildValidation, so validation sees whatever SetDefaults
        /// changed; the flag is created only if validation returns normally.
        /// </summary>
        public AsyncFeatureFlag Build()
        {
            SetDefaults();

            FeatureExperimentBuildValidator.BuildValidation<Func<Task>, bool>(this);

            return new AsyncFeatureFlag(this);
        }
    }

    /// <summary>
    /// Same flow as the no-result builder, but the delegates return Task&lt;TResult&gt;, Match
    /// compares two TResult values, and an optional Cleaner can be registered.
    /// </summary>
    public class AsyncFeatureExperimentBuilder<TResult> : BaseFeatureExperimentBuilder<Func<Task<TResult>>, TResult>
    {
        public AsyncFeatureExperimentBuilder(string featureName) : base(featureName)
        {

        }

        public AsyncFeatureExperimentBuilder<TResult> MatchingBy(Func<TResult, TResult, IExperimentContext, bool> match)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Match, "MatchingBy");

            Match = match;

            return this;
        }

        public AsyncFeatureExperimentBuilder<TResult> WithDefaultState(ExperimentState defaultState)
        {
            DefaultState = defaultState;

            return this;
        }

        public AsyncFeatureExperimentBuilder<TResult> WithExperimentName(string experimentName)
        {
            FeatureExperimentBuildValidator.NullOrWhiteSpaceValidation(experimentName, nameof(experimentName));
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentName, "WithExperimentName");

            ExperimentName = experimentName.Trim();

            return this;
        }

        public AsyncFeatureExperimentBuilder<TResult> WithExperimentProvider(IExperimentProvider experimentProvider)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentProvider, "WithExperimentProvider");

            ExperimentProvider = experimentProvider;

            return this;
        }

        public AsyncFeatureExperimentBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            OnExecution = onExecution;

            return this;
        }

        public AsyncFeatureExperimentBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);

            return this;
        }

        /// <summary>
        /// Set only through WithResultCleaner, which guards it with the same repeat check as the
        /// other single-use settings.
        /// </summary>
        public Func<TResult, TResult> Cleaner { get; protected set; }

        public AsyncFeatureExperimentBuilder<TResult> WithResultCleaner(Func<TResult, TResult> cleaner)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Cleaner, "WithResultCleaner");

            Cleaner = cleaner;

            return this;
        }

        public AsyncFeatureExperimentBuilder<TResult> WithResultPublisher(IExperimentResultPublisher resultPublisher)
        {
            ResultPublisher = resultPublisher;

            return this;
        }

        /// <summary>
        /// The candidate and control delegates each go through the repeat check with the stored
        /// value before being assigned.
        /// </summary>
        public AsyncFeatureExperimentBuilder<TResult> TryCandidate(Func<Task<TResult>> candidate)
        {
            FeatureExperimentBuildValidator.MultipleValidation(CandidateAction, "TryCandidate");
            CandidateAction = candidate;

            return this;
        }

        public AsyncFeatureExperimentBuilder<TResult> UseControl(Func<Task<TResult>> control)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ControlAction, "UseControl");
            ControlAction = control;

            return this;
        }

        /// <summary>
        /// Mirrors the non-generic Build and produces an AsyncFeatureFlag&lt;TResult&gt;.
        /// </summary>
        public AsyncFeatureFlag<TResult> Build()
        {
            SetDefaults();

            FeatureExperimentBuildValidator.BuildValidation<Func<Task<TResult>>, TResult>(this);

            return new AsyncFeatureFlag<TResult>(this);
        }
    }
}
