namespace Mitero
{
    /// <summary>
    /// Type of Outlook layout window.
    /// </summary>
    public enum OutlookWindowType
    {
        /// <summary>
        /// Message in outlook table browser.
        /// </summary>
        Explorer,
        /// <summary>
        /// Message in detached window.
        /// </summary>
        Inspector
    }
}
