/*
 * Declares factories for approval and feedback workflow events, built from local-file use, the due
 * date and, for approvals, restart-on-new-version.
 */
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public interface IWorkflowEvents
    {
        TrackEvent Approval(bool withLocalFile, System.DateTime dueDate, bool restartOnNewVersion);
        TrackEvent Feedback(bool withLocalFile, System.DateTime dueDate);
    }
}
