using Microsoft.Win32;

namespace Mitero.Helpers
{
    /// <summary>
    /// Supported Outlook versions
    /// </summary>
    public enum OutlookVersion
    {
        /// <summary>
        /// Undetermined
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Outlook 2003
        /// </summary>
        Outlook2003 = 11,

        /// <summary>
        /// Outlook 2007
        /// </summary>
        Outlook2007 = 12,

        /// <summary>
        /// Outlook 2010
        /// </summary>
        Outlook2010 = 14,

        /// <summary>
        /// Outlook 2013
        /// </summary>
        Outlook2013 = 15,

        /// <summary>
        /// Outlook 2016
        /// </summary>
        Outlook2016 = 16
    }
}
