/*
 * Exposes prebuilt track events for help-menu actions as properties. It also has a factory for
 * saving settings that records whether extended logging is on.
 */
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public interface IHelpEvents
    {
        TrackEvent GetLatestUpdate { get; }
        TrackEvent GetSupport { get; }
        TrackEvent Help { get; }
        TrackEvent SendFeedback { get; }
        TrackEvent SendLogs { get; }
        TrackEvent ViewReleaseNotes { get; }
        TrackEvent Save(bool extendedLogging);
    }
}
