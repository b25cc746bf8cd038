/*
 * Implements the analytics service without sending or storing anything. Only Events does work: it
 * returns the factory passed in, so callers can still build events.
 */
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics;

public class AnalyticsServiceStub(IAnalyticsEvents events) : IAnalyticsService
{
    public IAnalyticsEvents Events => events;

    public void ClearProperties()
    {
    }

    public void LogEvent(TrackEvent @event)
    {
    }

    public void RemoveProperty(EventProperty property)
    {
    }

    public void SetProperty(EventProperty property, string value)
    {
    }
}
