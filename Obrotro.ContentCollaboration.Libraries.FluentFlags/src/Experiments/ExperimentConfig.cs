/*
 * Immutable experiment configuration that pairs control and candidate delegates with a state label
 * and an enabled flag; internal factory methods create four preset states.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments
{
    /// <summary>
    /// TAction is limited to reference types, so default(TAction) gives a null candidate in the
    /// disabled states.
    /// </summary>
    public class ExperimentConfig<TAction>
           where TAction : class
    {
        public TAction Control { get; }

        public TAction Candidate { get; }

        public string State { get; }

        public bool IsEnabled { get; }

        public ExperimentConfig(TAction control, TAction candidate, string state, bool isEnabled)
        {
            Control = control;
            Candidate = candidate;
            State = state;
            IsEnabled = isEnabled;
        }

        internal static ExperimentConfig<TAction> GetRunningConfig(TAction control, TAction candidate) =>
            new ExperimentConfig<TAction>(control, candidate, "running", true);

        internal static ExperimentConfig<TAction> GetConfirmingConfig(TAction control, TAction candidate) =>
            new ExperimentConfig<TAction>(control, candidate, "confirming", true);

        /// <summary>
        /// The successful and off states carry only the control, with a null candidate and
        /// IsEnabled false; the running and confirming states carry both delegates and are enabled.
        /// </summary>
        internal static ExperimentConfig<TAction> GetSuccessfulConfig(TAction control) =>
            new ExperimentConfig<TAction>(control, default(TAction), "successful", false);

        internal static ExperimentConfig<TAction> GetOffConfig(TAction control) =>
            new ExperimentConfig<TAction>(control, default(TAction), "off", false);
    }
}
