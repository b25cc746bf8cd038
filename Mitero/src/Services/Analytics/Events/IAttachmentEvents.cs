/*
 * Declares factories that build track events for saving attachments to ShareFile and for the
 * chosen attachment conversion option.
 */
using System.Collections.Generic;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events
{

    public interface IAttachmentEvents
    {
        TrackEvent SaveToShareFile(bool useFileBox);
        TrackEvent SaveConvertOptions(ConvertAttachmentOptions option, Dictionary<object, object> properties = null);
    }
}
