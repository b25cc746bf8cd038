namespace Mitero.Services.Analytics.Events
{
    /// <summary>
    /// Values stored in attribute's ItemsName: ShareOptionsEventItemsName
    /// </summary>
    public enum ShareOptionsEventItemsName
    {
        /// <summary>
        /// Names recorded for each share option.
        /// </summary>
        UseFileBox, ConvertThreshold, Notifications, AccessOptions, Expiration, SelectedBannerCulture, MaxDownloads, ShareLatestVersion, ConvertRealSize
    }

    /// <summary>
    /// Values for attribute's Result: ShareOptionsEventResult
    /// </summary>
    public enum ShareOptionsEventResult
    {
        /// <summary>
        /// The outcome recorded for a share option.
        /// </summary>
        Default, Custom, On, Off
    }
}
