/*
 * Declares factories for encryption, request and attachment share-option save events. Only the
 * encryption one defaults its property dictionary to null, and only the attachment one takes a
 * FileLocation.
 */
using System.Collections.Generic;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{
    public interface IShareActionSettingEvents
    {
        TrackEvent SaveEncryptionShareOptions(ShareOptionsEventResult option, Dictionary<object, object> properties = null);
        TrackEvent SaveRequestShareOptions(ShareOptionsEventResult option, Dictionary<object, object> properties);
        TrackEvent SaveAttachmentShareOptions(ShareOptionsEventResult option, FileLocation location, Dictionary<object, object> properties);
    }
}
