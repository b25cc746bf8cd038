namespace Mitero.Wpf.Enumerations
{
    /// <summary>
    /// Defines an overlay modal type.
    /// </summary>
    public enum ModalType
    {
        /// <summary>
        /// Message is informational only.
        /// </summary>
        Info,

        /// <summary>
        /// Operation succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// Operation had non-fatal warnings.
        /// </summary>
        Warning,

        /// <summary>
        /// Operation failed.
        /// </summary>
        Error
    }
}
