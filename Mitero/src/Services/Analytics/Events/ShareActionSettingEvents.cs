/*
 * Builds track events whose names combine a share type (encrypt, request or attach files) with the
 * chosen option. For attachments the name also includes the file location.
 */
using System.Collections.Generic;
using ShareFile.Pendo.Client.Models;

namespace Mitero.Services.Analytics.Events;

public class ShareActionSettingEvents : PendoEvents, IShareActionSettingEvents
{
    public ShareActionSettingEvents(ISettingsProvider settingsProvider) : base(settingsProvider)
    {
    }
    
    /// <summary>
    /// "{0}" is filled with the option's ToString text, so an option named O gives "Encrypt/O".
    /// </summary>
    private const string EventName_EncryptOptions = "Encrypt/{0}";
    private const string EventName_RequestOptions = "Request/{0}";
    /// <summary>
    /// The location fills the first placeholder and the option the second, which is the reverse of
    /// the parameter order in SaveAttachmentShareOptions.
    /// </summary>
    private const string EventName_AttachOptions = "AttachFiles/{0}/{1}";


    /// <summary>
    /// Only this method gives properties a null default; the request and attachment methods require
    /// callers to pass the argument.
    /// </summary>
    public TrackEvent SaveEncryptionShareOptions(ShareOptionsEventResult option, Dictionary<object, object> properties = null)
    {
        var eventName = string.Format(EventName_EncryptOptions, option);
        return CreateEvent(eventName, properties);  
    }
    
    public TrackEvent SaveRequestShareOptions(ShareOptionsEventResult option,
        Dictionary<object, object> properties)
    {
        var eventName = string.Format(EventName_RequestOptions, option);
        return CreateEvent(eventName, properties);
    }
    
    public TrackEvent SaveAttachmentShareOptions(ShareOptionsEventResult option, FileLocation location,
        Dictionary<object, object> properties)
    {
        // For a location L and an option O, the event name is "AttachFiles/L/O".
        var eventName = string.Format(EventName_AttachOptions, location, option);
        return CreateEvent(eventName, properties);
    }
}
