/*
 * Builds the track events for sending mail, encrypted sending, the send-to context menu and
 * revoking shares. Each event is named by one of the constants below and passed to CreateEvent
 * from the PendoEvents base.
 */
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events;

public class MailEvents : PendoEvents, IMailEvents
{

    public MailEvents(ISettingsProvider settingsProvider) : base(settingsProvider)
    {
    }

    private const string EventName_SendEmail = "Send";
    private const string EventName_SendEncryptedEmail = "Send/Encrypted";
    private const string EventName_SendTo = "ContextMenu/SendTo";
    private const string EventName_RevokeShare = "Revoke/Share";
    private const string EventName_RevokeEncryptedEmail = "Revoke/Encrypted";

    /// <summary>
    /// These are expression-bodied properties, so every read calls CreateEvent again instead of
    /// returning one stored event.
    /// </summary>
    public TrackEvent SentEmail => CreateEvent(EventName_SendEmail);

    public TrackEvent SendToShareFile => CreateEvent(EventName_SendTo);

    public TrackEvent RevokeShare => CreateEvent(EventName_RevokeShare);

    public TrackEvent RevokeEncryptedEmail => CreateEvent(EventName_RevokeEncryptedEmail);

    private const string EventProperty_RequireLogin = "RequireLogin";
    private const string EventProperty_WithAttachments = "WithAttachments";

    public TrackEvent SentEncryptedEmail(bool requireLogin, bool hasAttachments)
    {
        // Both flags are stored as boxed booleans, not as text, unlike the UseFileBox property in
        // AttachmentEvents.
        var properties = new System.Collections.Generic.Dictionary<object, object>
        {
            { EventProperty_RequireLogin, requireLogin },
            { EventProperty_WithAttachments, hasAttachments }
        };

        return CreateEvent(EventName_SendEncryptedEmail, properties);
    }
}
