/*
 * Metric value carrying one double, fixed at construction and read-only.
 */
namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.MetricEmitter
{
    public class FlagNumeric : IMetricType
    {
        public double Value { get; }
        public FlagNumeric(double value)
        {
            Value = value;
        }
    }
}
