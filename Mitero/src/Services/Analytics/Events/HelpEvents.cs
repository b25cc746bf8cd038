/*
 * Creates analytics track events for the help section of the options dialog. Every property goes
 * through the base CreateEvent, so each read builds a new event with the current timestamp and ids
 * rather than returning a cached one. Save is the only member that adds a property.
 */
using Mitero.Extensions;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public class HelpEvents : PendoEvents, IHelpEvents
    {
        /// <summary>
        /// Names nest under "Options/Help", the name OptionsEvents gives the help event itself.
        /// </summary>
        private const string EventName_LatestUpdate = "Options/Help/LatestUpdate";
        private const string EventName_ReleaseNotes = "Options/Help/ReleaseNotes";
        private const string EventName_Support = "Options/Help/Support";
        private const string EventName_Feedback = "Options/Help/Feedback";
        private const string EventName_Help = "Options/Help/Help";
        private const string EventName_SendLogs = "Options/Help/SendLogs";
        private const string EventName_Save = "Options/Help/Save";

        private const string Property_ExtendedLogging = "ExtendedLogging";

        public HelpEvents(ISettingsProvider settingsProvider) : base(settingsProvider) { }

        public TrackEvent GetLatestUpdate => CreateEvent(EventName_LatestUpdate);

        public TrackEvent ViewReleaseNotes => CreateEvent(EventName_ReleaseNotes);

        public TrackEvent GetSupport => CreateEvent(EventName_Support);

        public TrackEvent SendFeedback => CreateEvent(EventName_Feedback);

        public TrackEvent Help => CreateEvent(EventName_Help);

        public TrackEvent SendLogs => CreateEvent(EventName_SendLogs);

        public TrackEvent Save(bool extendedLogging)
        {
            var ev = CreateEvent(EventName_Save);
            // bool.ToString yields "True" or "False", so only those two strings are recorded.
            ev.Properties[Property_ExtendedLogging] = extendedLogging.ToString();
            return ev;
        }
    }
}
