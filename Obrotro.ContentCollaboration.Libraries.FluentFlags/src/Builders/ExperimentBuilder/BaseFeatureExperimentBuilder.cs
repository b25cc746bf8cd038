/*
 * Holds the state shared by every experiment builder: the control and candidate delegates, the
 * match function, the publisher, the provider, the name and the default state. These are protected
 * internal so the build validator can read them. SetDefaults fills the two optional pieces before
 * validation.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments;
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder
{
    public abstract class BaseFeatureExperimentBuilder<TAction, TMatch>: BaseFeatureBuilder
    {
        protected internal TAction ControlAction { get; protected set; }
        protected internal TAction CandidateAction { get; protected set; }

        protected internal Func<TMatch, TMatch, IExperimentContext, bool> Match { get; protected set; }

        protected internal IExperimentResultPublisher ResultPublisher { get; protected set; }

        protected internal ExperimentState DefaultState { get; protected set; }
        protected internal IExperimentProvider ExperimentProvider { get; protected set; }
        protected internal string ExperimentName { get; protected set; }

        protected BaseFeatureExperimentBuilder(string featureName) : base(featureName)
        {
            DefaultState = ExperimentState.Off;
        }

        protected void SetDefaults()
        {
            Match = Match ?? DefaultMatch;

            // Falls back to the feature name when WithExperimentName was never called.
            ExperimentName = ExperimentName ?? FeatureName;
        }

        protected static bool DefaultMatch(TMatch control, TMatch candidate, IExperimentContext context)
        {
            // If both are null the result is true, and if only one is null it is false; otherwise
            // Equals decides, and the context is ignored. For bool results, true against false
            // gives false.
            return control == null && candidate == null || (control != null && candidate != null && control.Equals(candidate));
        }
    }
}
