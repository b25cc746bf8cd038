/*
 * Configures a synchronous experiment whose control and candidate map a TRequest to a TResult, and
 * yields a FeatureFlag of TRequest and TResult. Setters write into state kept by the base builder
 * and return this for chaining, and most of them reject a second non-null value. Build first fills
 * the default match and name, then validates, then gives the builder to the flag.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder.Internal;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder
{
    public class FeatureExperimentBuilder<TRequest, TResult> : BaseFeatureExperimentBuilder<Func<TRequest, TResult>, TResult>
    {
        public FeatureExperimentBuilder<TRequest, TResult> TryCandidate(Func<TRequest, TResult> candidate)
        {
            FeatureExperimentBuildValidator.MultipleValidation(CandidateAction, nameof(TryCandidate));

            this.CandidateAction = candidate;
            return this;
        }

        public FeatureExperimentBuilder<TRequest, TResult> UseControl(Func<TRequest, TResult> control)
        {
            // An explicit null argument is stored as-is and leaves the slot open. BuildValidation
            // later rejects a missing control.
            FeatureExperimentBuildValidator.MultipleValidation(ControlAction, nameof(UseControl));

            this.ControlAction = control;
            return this;
        }

        public FeatureFlag<TRequest, TResult> Build()
        {
            SetDefaults();

            FeatureExperimentBuildValidator.BuildValidation(this);

            return new FeatureFlag<TRequest, TResult>(this);
        }

        /// <summary>
        /// Kept on this subclass rather than the base, so BuildValidation never requires it.
        /// </summary>
        protected internal Func<TResult, TResult> Cleaner { get; protected set; }

        public FeatureExperimentBuilder(string featureName) : base(featureName) { }

        /// <summary>
        /// The function takes two TResult values and a context, the same shape as
        /// DefaultMatch(control, candidate, context). When none is given, DefaultMatch compares the
        /// two results using null checks and Equals.
        /// </summary>
        public FeatureExperimentBuilder<TRequest, TResult> MatchingBy(Func<TResult, TResult, IExperimentContext, bool> match)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Match, "MatchingBy");

            this.Match = match;
            return this;
        }

        public FeatureExperimentBuilder<TRequest, TResult> WithDefaultState(ExperimentState defaultState)
        {
            this.DefaultState = defaultState;
            return this;
        }

        /// <summary>
        /// If Build has already filled ExperimentName from FeatureName, a later call here throws
        /// ArgumentException.
        /// </summary>
        public FeatureExperimentBuilder<TRequest, TResult> WithExperimentName(string experimentName)
        {
            FeatureExperimentBuildValidator.NullOrWhiteSpaceValidation(experimentName, nameof(experimentName));
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentName, nameof(WithExperimentName));

            this.ExperimentName = experimentName.Trim();
            return this;
        }

        public FeatureExperimentBuilder<TRequest, TResult> WithExperimentProvider(IExperimentProvider experimentProvider)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentProvider, nameof(WithExperimentProvider));

            this.ExperimentProvider = experimentProvider;
            return this;
        }

        /// <summary>
        /// Unchecked setter: a later call overwrites the callback, and null is accepted.
        /// </summary>
        public FeatureExperimentBuilder<TRequest, TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            this.OnExecution = onExecution;
            return this;
        }

        /// <summary>
        /// Hands the provider to the base SetProvider. BuildValidation later requires
        /// ConfigurationProvider to be non-null.
        /// </summary>
        public FeatureExperimentBuilder<TRequest, TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);
            return this;
        }

        public FeatureExperimentBuilder<TRequest, TResult> WithResultCleaner(Func<TResult, TResult> cleaner)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Cleaner, nameof(WithResultCleaner));

            this.Cleaner = cleaner;
            return this;
        }

        public FeatureExperimentBuilder<TRequest, TResult> WithResultPublisher(IExperimentResultPublisher resultPublisher)
        {
            this.ResultPublisher = resultPublisher;
            return this;
        }
    }
}
