namespace Mitero.Wpf.Enumerations
{
    /// <summary>
    /// Specifies basic rules for how attachments
    /// are converted to ShareFile links.
    /// </summary>
    public enum AttachmentConversionMode
    {
        /// <summary>
        /// No attachments are converted to ShareFile links.
        /// </summary>
        None,

        /// <summary>
        /// Only attachments greater than a configured size threshold
        /// are converted to shareFile links.
        /// </summary>
        Threshold,

        /// <summary>
        /// All attachments are converted to ShareFile links.
        /// </summary>
        All
    }
}
