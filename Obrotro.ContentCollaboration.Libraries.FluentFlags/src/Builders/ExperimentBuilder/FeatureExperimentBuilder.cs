/*
 * Configures a synchronous experiment whose control and candidate are parameterless Actions, and
 * produces a FeatureFlag from it. Because the actions return nothing, results are compared as bool
 * and no result cleaner exists. Setters record each piece once on the shared base state and return
 * this. Build applies defaults, validates, and passes the builder to FeatureFlag.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder.Internal;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder
{
    public class FeatureExperimentBuilder: BaseFeatureExperimentBuilder<Action, bool>
    {
        public FeatureExperimentBuilder TryCandidate(Action candidate)
        {
            FeatureExperimentBuildValidator.MultipleValidation(CandidateAction, nameof(TryCandidate));

            this.CandidateAction = candidate;
            return this;
        }

        /// <summary>
        /// Throws ArgumentException "[UseControl] can only be configured once." when a control is
        /// already set.
        /// </summary>
        public FeatureExperimentBuilder UseControl(Action control)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ControlAction, nameof(UseControl));

            this.ControlAction = control;
            return this;
        }

        public FeatureFlag Build()
        {
            SetDefaults();

            // Throws InvalidOperationException naming the first missing piece. The experiment
            // provider is checked first, then the configuration provider, control, candidate and
            // publisher.
            FeatureExperimentBuildValidator.BuildValidation(this);

            return new FeatureFlag(this);
        }

        public FeatureExperimentBuilder(string featureName) : base(featureName) { }

        /// <summary>
        /// With no custom match, DefaultMatch compares the two bools with Equals, so true against
        /// true matches and true against false does not.
        /// </summary>
        public FeatureExperimentBuilder MatchingBy(Func<bool, bool, IExperimentContext, bool> match)
        {
            FeatureExperimentBuildValidator.MultipleValidation(Match, "MatchingBy");

            this.Match = match;
            return this;
        }

        public FeatureExperimentBuilder WithDefaultState(ExperimentState defaultState)
        {
            this.DefaultState = defaultState;
            return this;
        }

        public FeatureExperimentBuilder WithExperimentName(string experimentName)
        {
            FeatureExperimentBuildValidator.NullOrWhiteSpaceValidation(experimentName, nameof(experimentName));
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentName, nameof(WithExperimentName));

            this.ExperimentName = experimentName.Trim();
            return this;
        }

        public FeatureExperimentBuilder WithExperimentProvider(IExperimentProvider experimentProvider)
        {
            FeatureExperimentBuildValidator.MultipleValidation(ExperimentProvider, nameof(WithExperimentProvider));

            this.ExperimentProvider = experimentProvider;
            return this;
        }

        public FeatureExperimentBuilder WithOnExecution(Action<FlagExecutionContext> onExecution)
        {
            this.OnExecution = onExecution;
            return this;
        }

        public FeatureExperimentBuilder WithProvider(FeatureConfigurationProvider provider)
        {
            SetProvider(provider);
            return this;
        }

        /// <summary>
        /// A publisher is required at build time, yet repeat calls are allowed here and the last
        /// publisher wins.
        /// </summary>
        public FeatureExperimentBuilder WithResultPublisher(IExperimentResultPublisher resultPublisher)
        {
            this.ResultPublisher = resultPublisher;
            return this;
        }
    }
}
