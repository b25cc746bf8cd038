/*
 * Lowercase string forms matching each ExperimentState member by name, for example Running and
 * "running".
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments.Internal
{
    internal static class ExperimentStateValues
    {
        public const string Off = "off";
        public const string Running = "running";
        public const string Confirming = "confirming";
        public const string Successful = "successful";
    }
}
