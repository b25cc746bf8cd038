/*
 * Groups the seven analytics event factories behind one IAnalyticsEvents object. Each factory is
 * wrapped in Lazy, so it is created only the first time its property is read, and later reads
 * return that same instance.
 */
using System;
using Mitero.Services.Analytics.Events;

namespace Mitero.Services.Analytics;

public class AnalyticsEvents(
    Lazy<IHelpEvents> lazyHelpEvents,
    Lazy<ILoginEvents> lazyLoginEvents,
    Lazy<IMailEvents> lazyMailEvents,
    Lazy<IOptionsEvents> lazyOptionsEvents,
    Lazy<IShareActionSettingEvents> lazyShareActionSettingsEvents,
    Lazy<IWorkflowEvents> lazyWorkflowEvents,
    Lazy<IAttachmentEvents> lazyAttachmentEvents)
    : IAnalyticsEvents
{
    public IHelpEvents Help =>
        lazyHelpEvents.Value;

    public ILoginEvents Login =>
        lazyLoginEvents.Value;

    public IMailEvents Mail =>
        lazyMailEvents.Value;

    public IOptionsEvents Options =>
        lazyOptionsEvents.Value;

    /// <summary>
    /// The property is named Share, although the factory it returns is the share-action-setting
    /// one.
    /// </summary>
    public IShareActionSettingEvents Share =>
        lazyShareActionSettingsEvents.Value;

    public IWorkflowEvents Workflow =>
        lazyWorkflowEvents.Value;

    public IAttachmentEvents Attachment =>
        lazyAttachmentEvents.Value;
}
