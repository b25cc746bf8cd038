using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics
{
    /// <summary>
    /// Service to push analytics/telemetry events with analytics properties.
    /// </summary>
    public interface IAnalyticsService
    {
        /// <summary>
        /// Entry point for analytics
        /// </summary>
        IAnalyticsEvents Events { get; }

        /// <summary>
        /// Cache's supplied property, in a static object, where it will be retrieved
        /// when pushing a tracking event.
        /// </summary>
        void SetProperty(EventProperty property, string value);

        /// <summary>
        /// Removes one cached property so later events are sent without it.
        /// </summary>
        void RemoveProperty(EventProperty property);

        /// <summary>
        /// Clear the static dictionary between instances lf the service.
        /// </summary>
        void ClearProperties();

        /// <summary>
        /// Send the underlying track event
        /// </summary>
        /// <param name="event">a track event</param>
        void LogEvent(TrackEvent @event);
    }
}
