/*
 * Looks up a localized warning text for an access level and access right in one of two fixed
 * two-level tables, chosen by optionWindow. GetWarningString picks the table, finds the map for
 * the level, then the text for the right. It returns an empty string when the level has no map.
 * Both tables are static readonly and built once, so the Localized strings are read a single time,
 * when the type first initializes.
 */
using System.Collections.Generic;
using Mitero.Localization;
using Mitero.Wpf.Enumerations;
using ShareFile.Api.Client.Models;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Wpf.Models
{
    public static class AccessLevelWarnings
    {
        /// <summary>
        /// Table used when optionWindow is true. It has entries only for Anonymous and
        /// NameAndEmail, so any sign-in level finds no map here and gets an empty string.
        /// Watermarked rights reuse the text of their plain counterparts.
        /// </summary>
        private static readonly Dictionary<ShareAccessLevel, Dictionary<ShareAccessRightType, string>> AccessOptionsWarning = new Dictionary<ShareAccessLevel, Dictionary<ShareAccessRightType, string>>
        {
            {
                ShareAccessLevel.Anonymous,
                new Dictionary<ShareAccessRightType, string>
                {
                    { ShareAccessRightType.View, Localized.AnyoneCanView },
                    { ShareAccessRightType.ViewWatermark, Localized.AnyoneCanView },
                    { ShareAccessRightType.DownloadWatermark, Localized.AnyoneCanDownload },
                    { ShareAccessRightType.Download, Localized.AnyoneCanDownload }
                }
            },
            {
                ShareAccessLevel.NameAndEmail,
                new Dictionary<ShareAccessRightType, string> {
                    { ShareAccessRightType.View, Localized.AnyoneCanView },
                    { ShareAccessRightType.ViewWatermark, Localized.AnyoneCanView},
                    { ShareAccessRightType.DownloadWatermark, Localized.AnyoneCanDownload},
                    { ShareAccessRightType.Download, Localized.AnyoneCanDownload }
                }
            }
        };

        /// <summary>
        /// Table used when optionWindow is false, covering five access levels. Only the three
        /// sign-in levels give watermarked rights their own text. Anonymous and NameAndEmail reuse
        /// the plain view and download strings.
        /// </summary>
        private static readonly Dictionary<ShareAccessLevel, Dictionary<ShareAccessRightType, string>> AccessLevelWarningMessage = new Dictionary<ShareAccessLevel, Dictionary<ShareAccessRightType, string>>
        {
            {
                ShareAccessLevel.LoginRequiredClientsAndEmployees,
                new Dictionary<ShareAccessRightType, string>
                {
                    { ShareAccessRightType.View, Localized.UsersCanView },
                    { ShareAccessRightType.ViewWatermark, Localized.UsersCanViewWatermarked},
                    { ShareAccessRightType.DownloadWatermark, Localized.UsersCanDownloadWatermarked},
                    { ShareAccessRightType.Download, Localized.UsersCanDownload }
                }
            },
            {
                ShareAccessLevel.LoginRequiredEmployeesOnly,
                new Dictionary<ShareAccessRightType, string>
                {
                    { ShareAccessRightType.View, Localized.EmployeesCanView},
                    { ShareAccessRightType.ViewWatermark, Localized.EmployeesCanViewWatermarked},
                    { ShareAccessRightType.DownloadWatermark, Localized.EmployeesCanDownloadWatermarked},
                    { ShareAccessRightType.Download, Localized.EmployeesCanDownload }
                }
            },
            {
                ShareAccessLevel.LoginRequired,
                new Dictionary<ShareAccessRightType, string>
                {
                    { ShareAccessRightType.View, Localized.ReceiptsViewOnlySignIn },
                    { ShareAccessRightType.ViewWatermark, Localized.ReceiptsViewOnlySignInWaterMark },
                    { ShareAccessRightType.DownloadWatermark, Localized.ReceiptsDownLoadWaterMark },
                    { ShareAccessRightType.Download, Localized.ReceiptsDownLoadSignIn }
                }
            },
            {
                ShareAccessLevel.Anonymous,
                new Dictionary<ShareAccessRightType, string>
                {
                    { ShareAccessRightType.View, Localized.LinkAnyoneView },
                    { ShareAccessRightType.ViewWatermark, Localized.LinkAnyoneView},
                    { ShareAccessRightType.DownloadWatermark, Localized.LinkAnyoneDownload},
                    { ShareAccessRightType.Download, Localized.LinkAnyoneDownload }
                }
            },
            {
                ShareAccessLevel.NameAndEmail,
                new Dictionary<ShareAccessRightType, string> {
                    { ShareAccessRightType.View, Localized.LinkAnyoneView},
                    { ShareAccessRightType.ViewWatermark, Localized.LinkAnyoneView},
                    { ShareAccessRightType.DownloadWatermark, Localized.LinkAnyoneDownload},
                    { ShareAccessRightType.Download, Localized.LinkAnyoneDownload }
                }
            }
        };

        /// <summary>
        /// The defaults look up the Download right in the options table. Example: (Anonymous)
        /// returns Localized.AnyoneCanDownload, (LoginRequired) returns an empty string because the
        /// options table lacks that level, and (LoginRequired, View, false) returns
        /// Localized.ReceiptsViewOnlySignIn.
        /// </summary>
        public static string GetWarningString(ShareAccessLevel accessLevel, ShareAccessRightType accessRight = ShareAccessRightType.Download, bool optionWindow = true)
        {
            var warning = string.Empty;
            Dictionary<ShareAccessRightType, string> rightLevelWarnings;
            // A failed TryGetValue sets rightLevelWarnings to null, and the check below relies on
            // that.
            if (!optionWindow)
                AccessLevelWarningMessage.TryGetValue(accessLevel, out rightLevelWarnings);
            else
                AccessOptionsWarning.TryGetValue(accessLevel, out rightLevelWarnings);

            // When the level map exists but lacks accessRight, TryGetValue overwrites warning with
            // null, so the result is null rather than empty. Every map here holds four entries, so
            // the Count test passes whenever a map is found.
            if (rightLevelWarnings != null && rightLevelWarnings.Count > 0)
                rightLevelWarnings.TryGetValue(accessRight, out warning);

            return warning;
        }
    }
}
