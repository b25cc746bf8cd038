namespace Obrotro.ContentCollaboration.Libraries.FluentFlags.MetricEmitter
{
    /// <summary>
    /// Marker for the metric values a provider can emit.
    /// </summary>
    public interface IMetricType
    {
    }
}
