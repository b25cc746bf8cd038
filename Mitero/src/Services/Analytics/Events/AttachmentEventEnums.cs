namespace Mitero.Services.Analytics.Events
{
    /// <summary>
    /// save > attachment mode to
    /// </summary>
    public enum FileLocation {PC, ShareFile}

    /// <summary>
    /// The values mirror the attachment conversion modes.
    /// </summary>
    public enum ConvertAttachmentOptions { Always, OverSize, Manual }
}
