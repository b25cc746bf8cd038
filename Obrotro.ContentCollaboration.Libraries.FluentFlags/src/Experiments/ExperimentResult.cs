/*
 * Immutable outcome of one experiment run, holding the experiment name, the control and candidate
 * observations, whether they matched, and extra context values keyed by name.
 */
using System.Collections.Generic;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments
{
    public class ExperimentResult<TResult, TClean>
    {
        public string ExperimentName { get; }

        public ExperimentObservation<TResult, TClean> Control { get; }

        public ExperimentObservation<TResult, TClean> Candidate { get; }

        public bool IsMatched { get; }

        /// <summary>
        /// The constructor keeps the reference it is passed; IsMatched is likewise taken as given
        /// rather than computed here.
        /// </summary>
        public IReadOnlyDictionary<string, object> Contexts { get; }

        public ExperimentResult(string experimentName, 
            ExperimentObservation<TResult, TClean> control, 
            ExperimentObservation<TResult, TClean> candidate, 
            bool isMatched, 
            IReadOnlyDictionary<string, object> contexts)
        {
            ExperimentName = experimentName;
            Control = control;
            Candidate = candidate;
            IsMatched = isMatched;
            Contexts = contexts;
        }
    }
}
