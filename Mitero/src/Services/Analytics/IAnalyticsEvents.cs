/*
 * Groups the event factory interfaces under one object, so callers reach any factory through a
 * single property path. They then pass the built TrackEvent to the analytics service's LogEvent.
 */
using ShareFile.Pendo.Client.Models;
using Mitero.Services.Analytics.Events;

namespace Mitero.Services.Analytics
{
    /// <summary>
    /// Analytics Event Factories to allow call simplification
    /// 
    /// e.g.:
    /// 
    /// AnalyticsService.LogEvent(AnalyticsService.Events.Login.LogIn("username/password"));
    /// AnalyticsService.LogEvent(AnalyticsService.Events.Mail.Send(SendType.ShareFile));
    /// </summary>
    public interface IAnalyticsEvents
    {
        IAttachmentEvents Attachment { get; }
        IHelpEvents Help { get; }
        ILoginEvents Login { get; }
        IMailEvents Mail { get; }
        IOptionsEvents Options { get; }
        IShareActionSettingEvents Share { get; }
        IWorkflowEvents Workflow { get; }
    }
}
