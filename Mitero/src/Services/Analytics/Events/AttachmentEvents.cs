/*
 * Builds the track events for saving an attachment and for converting one, using the name and
 * property helpers from the PendoEvents base.
 */
using System.Collections.Generic;
using Mitero.Extensions;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events;

public class AttachmentEvents : PendoEvents, IAttachmentEvents
{
    public AttachmentEvents(ISettingsProvider settingsProvider) : base(settingsProvider)
    {
    }

    private const string EventName_SaveAttachment = "Attachment/Save";

    public TrackEvent SaveToShareFile(bool useFileBox)
    {
        var parameter = CreateEvent(EventName_SaveAttachment);
        
        // TryAdd leaves an existing UseFileBox entry unchanged, and the stored value is the bool's
        // text, "True" or "False".
        parameter.Properties.TryAdd(ShareOptionsEventItemsName.UseFileBox.ToString(), useFileBox.ToString());
        
        return parameter;
    }

    public TrackEvent SaveConvertOptions(ConvertAttachmentOptions option,
        Dictionary<object, object> properties = null)
    {
        // Manual adds no suffix, so its event name is "Attachment/Convert". Any other option
        // appends its name, giving for example "Attachment/Convert/X" for an option named X.
        var source = option == ConvertAttachmentOptions.Manual ? "" : $"/{option}";
        var eventName = $"Attachment/Convert{source}";
        return CreateEvent(eventName, properties);   
    }
}
