/*
 * Immutable record of one experiment branch run: its name, raw and cleaned result, elapsed time
 * and any exception.
 */
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments
{
    public class ExperimentObservation<TResult, TClean>
    {
        public string Name { get; }

        public TResult Value { get; }

        public TClean CleanedValue { get; }

        public TimeSpan Duration { get; }

        public Exception Exception { get; }

        /// <summary>
        /// Computed rather than stored, so it is true exactly when a non-null exception was passed
        /// in.
        /// </summary>
        public bool ExceptionThrown => Exception != null;

        public ExperimentObservation(string name, TResult value, TClean cleanedValue, TimeSpan duration, Exception exception)
        {
            Name = name;
            Value = value;
            CleanedValue = cleanedValue;
            Duration = duration;
            Exception = exception;
        }
    }
}
