/*
 * Creates workflow track events for approval and feedback. Both build their name from the type and
 * whether a local file is used, and store the due date as whole days from now. Approval also
 * stores its restart flag as "True" or "False".
 */
using System;
using Mitero.Extensions;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public class WorkflowEvents : PendoEvents, IWorkflowEvents
    {
        private const string Type_Approval = "Approval";
        private const string Type_Feedback = "Feedback";

        /// <summary>
        /// The stored keys are the short labels "Due" and "Restart", not the constant names.
        /// </summary>
        private const string Property_DueDays = "Due";
        private const string Property_RestartOnNewVersion = "Restart";

        public WorkflowEvents(ISettingsProvider settingsProvider) : base(settingsProvider) { }

        public TrackEvent Approval(bool withLocalFile, DateTime dueDate, bool restartOnNewVersion)
        {
            var trackEvent = CreateEvent(GetEventName(Type_Approval, withLocalFile));
            trackEvent.Properties.TryAdd(Property_DueDays, GetDueDays(dueDate));
            trackEvent.Properties.TryAdd(Property_RestartOnNewVersion, restartOnNewVersion.ToString());
            return trackEvent;
        }

        public TrackEvent Feedback(bool withLocalFile, DateTime dueDate)
        {
            var trackEvent = CreateEvent(GetEventName(Type_Feedback, withLocalFile));
            trackEvent.Properties.TryAdd(Property_DueDays, GetDueDays(dueDate));
            return trackEvent;
        }

        private string GetEventName(string eventType, bool withLocalFile)
        {
            // For example, an approval with a local file becomes "Workflow/Approval/PC", if
            // the enum member name is the text that is written.
            return $"Workflow/{eventType}/{(withLocalFile ? FileLocation.PC : FileLocation.ShareFile)}";
        }

        private string GetDueDays(DateTime dueDate)
        {
            // Ceiling rounds part days up, measured against local time at the call. Due in 36
            // hours gives 1.5, stored as "2"; due 36 hours ago gives -1.5, stored as "-1".
            return Math.Ceiling((dueDate - DateTime.Now).TotalDays).ToString();
        }
    }
}
