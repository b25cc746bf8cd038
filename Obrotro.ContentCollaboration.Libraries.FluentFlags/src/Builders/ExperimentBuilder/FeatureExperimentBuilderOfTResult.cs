/*
 * Configures a synchronous experiment whose control and candidate take no input and return a
 * TResult, producing a FeatureFlag of TResult. It follows the same flow as the sibling builders:
 * once-only setters store pieces in the shared base state, and Build applies defaults, validates
 * and constructs the flag from the builder itself. The result cleaner is optional and lives only
 * on this class.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder.Internal;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder
{
    public class FeatureExperimentBuilder<TResult>: BaseFeatureExperimentBuilder<Func<TResult>, TResult>
    {
        /// <summary>
        /// A second non-null candidate throws ArgumentException whose parameter name is
        /// TryCandidate.
        /// </summary>
        public FeatureExperimentBuilder<TResult> TryCandidate(Func<TResult> candidate)
        {
            FeatureExperimentBuildValidator.MultipleValidation(CandidateAction, nameof(TryCandidate));

            this.CandidateAction = candidate;
            return this;
        }

        public FeatureExperimentBuilder<TResult> UseControl(Func<TResult> control)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ControlAction, nameof(UseControl));

            this.ControlAction = control;
            return this;
        }

        public FeatureFlag<TResult> Build()
        {
            // SetDefaults fills only empty slots using ??, so a match function or experiment name
            // set earlier is kept.
            SetDefaults();

            FeatureExperimentBuildValidator.BuildValidation(this);

            return new FeatureFlag<TResult>(this);
        }

        protected internal Func<TResult, TResult> Cleaner { get; protected set; }

        public FeatureExperimentBuilder(string featureName) : base(featureName) {}

        /// <summary>
        /// Once-only: a second call throws ArgumentException, as does any call after Build has
        /// installed DefaultMatch.
        /// </summary>
        public FeatureExperimentBuilder<TResult> MatchingBy(Func<TResult, TResult, IExperimentContext, bool> match)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Match, "MatchingBy");

            this.Match = match;
            return this;
        }

        /// <summary>
        /// Any ExperimentState may be set, any number of times. Without this call the base
        /// constructor's Off applies.
        /// </summary>
        public FeatureExperimentBuilder<TResult> WithDefaultState(ExperimentState defaultState)
        {
            this.DefaultState = defaultState;
            return this;
        }

        public FeatureExperimentBuilder<TResult> WithExperimentName(string experimentName)
        {
            FeatureExperimentBuildValidator.NullOrWhiteSpaceValidation(experimentName, nameof(experimentName));
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentName, nameof(WithExperimentName));

            this.ExperimentName = experimentName.Trim();
            return this;
        }

        public FeatureExperimentBuilder<TResult> WithExperimentProvider(IExperimentProvider experimentProvider)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentProvider, nameof(WithExperimentProvider));

            this.ExperimentProvider = experimentProvider;
            return this;
        }

        public FeatureExperimentBuilder<TResult> WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            this.OnExecution = onExecution;
            return this;
        }

        public FeatureExperimentBuilder<TResult> WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);
            return this;
        }

        /// <summary>
        /// Follows the same once-only rule as the delegates: after one non-null cleaner is stored,
        /// further calls throw.
        /// </summary>
        public FeatureExperimentBuilder<TResult> WithResultCleaner(Func<TResult, TResult> cleaner)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Cleaner, nameof(WithResultCleaner));

            this.Cleaner = cleaner;
            return this;
        }

        /// <summary>
        /// Null is accepted here, but Build then throws InvalidOperationException "ResultPublisher
        /// is required".
        /// </summary>
        public FeatureExperimentBuilder<TResult> WithResultPublisher(IExperimentResultPublisher resultPublisher)
        {
            this.ResultPublisher = resultPublisher;
            return this;
        }
    }
}
