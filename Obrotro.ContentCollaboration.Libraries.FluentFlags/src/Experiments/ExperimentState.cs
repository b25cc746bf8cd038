/*
 * Experiment states; Off, the zero value, is the builders' default.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.Experiments
{
    public enum ExperimentState
    {
        Off,
        Running,
        Confirming,
        Successful
    }
}
