/*
 * Guards used by the experiment builders. Two checks run inside individual setters and one runs
 * once at Build. Each throws at the first problem it finds rather than collecting them.
 */
using System;

namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Builders.ExperimentBuilder.Internal
{
    internal static class FeatureExperimentBuildValidator
    {
        internal static void NullOrWhiteSpaceValidation(string value, string configName)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentNullException(configName);
        }

        /// <summary>
        /// Receives the field's current value, not the new one, so it passes whenever nothing has
        /// been stored yet. A boxed enum would always be non-null, and the DefaultState setters do
        /// not call it.
        /// </summary>
        internal static void MultipleValidation(object obj, string configName)
        {
            if (obj != null)
                throw new ArgumentException($"[{configName}] can only be configured once.", configName);
        }

        /// <summary>
        /// Checks run in a fixed order, and the message names the first missing member, for example
        /// "ExperimentProvider is required".
        /// </summary>
        internal static void BuildValidation<TAction, TMatch>(BaseFeatureExperimentBuilder<TAction, TMatch> builder)
        {
            if (builder.ExperimentProvider == null)
                throw new InvalidOperationException(nameof(builder.ExperimentProvider) + " is required");

            if (builder.ConfigurationProvider == null)
                throw new InvalidOperationException(nameof(builder.ConfigurationProvider) + " is required");

            if (builder.ControlAction == null)
                throw new InvalidOperationException(nameof(builder.ControlAction) + " is required");

            if (builder.CandidateAction == null)
                throw new InvalidOperationException(nameof(builder.CandidateAction) + " is required");

            if (builder.ResultPublisher == null)
                throw new InvalidOperationException(nameof(builder.ResultPublisher) + " is required");

            if (builder.Match == null)
                throw new InvalidOperationException(nameof(builder.Match) + " is required");

            if (builder.ExperimentName == null)
                throw new InvalidOperationException(nameof(builder.ExperimentName) + " is required");
        }
    }
}
