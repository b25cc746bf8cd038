namespace Mitero.Wpf.ViewModels.WhatsNew
{
    /// <summary>
    /// Represents the different dialog display modes
    /// </summary>
    public enum WhatsNewDialogMode
    {
        /// <summary>
        /// Default dialog, display when plugin is initializing
        /// </summary>
        AutoUpdate = 0,

        /// <summary>
        /// Display when user requests it, update already installed
        /// </summary>
        UpdateInstalled = 1,

        /// <summary>
        /// Display when user requests it, checking for update
        /// </summary>
        CheckingForUpdates = 5,

        /// <summary>
        /// Display when user requests it, updated is avaialble but not installed
        /// </summary>
        UpdateAvailable = 2,

        /// <summary>
        /// Display when user requestss it, update failed
        /// </summary>
        UpdateFailed = 3,

        /// <summary>
        /// Display when user requests it, no update available
        /// </summary>
        NoUpdateFound = 4
    }
}
