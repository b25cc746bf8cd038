/*
 * Metric value carrying one string, fixed at construction and read-only.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.MetricEmitter
{
    public class FlagString : IMetricType
    {
        public string Value { get; }
        public FlagString(string value)
        {
            Value = value;
        }
    }
}
