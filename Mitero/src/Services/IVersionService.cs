/*
 * Declares read-only version information for Outlook, Windows and .NET.
 */
using Mitero.Helpers;
using Microsoft.Win32;

namespace Mitero.Services
{
    public interface IVersionService
    {
        /// <summary>
        /// OutlookVersion values follow the Outlook major number, for example 14 for 2010 and 16
        /// for 2016, with 0 for Unknown.
        /// </summary>
        OutlookVersion OutlookVersion { get; }

        string OutlookVersionString { get; }

        /// <summary>
        /// Value of the Outlook.Application.Version Property
        /// </summary>
        string RawOutlookVersion { get; }

        string WindowsOsVersion { get; }

        VersionHelper.DotNetVersion DotNetVersion { get; }
    }
}
