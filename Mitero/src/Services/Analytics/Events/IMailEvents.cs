/*
 * Exposes fixed track events for mail actions. A factory for encrypted sends takes flags for login
 * requirement and attachments.
 */
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public interface IMailEvents
    {
        TrackEvent SentEmail { get; }
        TrackEvent SendToShareFile { get; }
        TrackEvent RevokeShare { get; }
        TrackEvent RevokeEncryptedEmail { get; }
        TrackEvent SentEncryptedEmail(bool requireLogin, bool hasAttachments);
    }
}
