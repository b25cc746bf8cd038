/*
 * Builds the list of access-level choices from the ShareFile API's ShareAccessLevels flags,
 * pairing each local ShareAccessLevel with a localized description. It also decides whether the
 * warning for a chosen level should be shown as an error.
 */
using System.Collections.Generic;
using Mitero.Localization;
using Mitero.Wpf.Enumerations;
using ShareFile.Api.Client.Models;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Wpf.Models
{
    public class ShareAccessLevelItem
    {
        public ShareAccessLevel ShareAccessLevel { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Items come out in a fixed order, and each optional item is added only when HasFlag finds
        /// its flag. Example: Anonymous | Employees yields Anonymous, then LoginRequired, then
        /// LoginRequiredEmployeesOnly.
        /// </summary>
        public static IEnumerable<ShareAccessLevelItem> CreateList(ShareAccessLevels shareAccessLevels)
        {
            var list = new List<ShareAccessLevelItem>();

            if (shareAccessLevels.HasFlag(ShareAccessLevels.Anonymous))
            {
                list.Add(
                    new ShareAccessLevelItem
                    {
                        ShareAccessLevel = ShareAccessLevel.Anonymous,
                        Description = Localized.AllowAnonymous
                    }
                );
            }

            if (shareAccessLevels.HasFlag(ShareAccessLevels.NameAndEmail))
            {
                list.Add(
                    new ShareAccessLevelItem
                    {
                        ShareAccessLevel = ShareAccessLevel.NameAndEmail,
                        Description = Localized.EnterNameAndEmail
                    }
                );
            }

            // Added unconditionally, so the list is never empty. When none of the four HasFlag
            // checks pass, it holds only this item.
            list.Add(
                new ShareAccessLevelItem
                {
                    ShareAccessLevel = ShareAccessLevel.LoginRequired,
                    Description = Localized.SignIn
                }
            );

            if (shareAccessLevels.HasFlag(ShareAccessLevels.ClientsAndEmployees))
            {
                list.Add(
                    new ShareAccessLevelItem
                    {
                        ShareAccessLevel = ShareAccessLevel.LoginRequiredClientsAndEmployees,
                        Description = Localized.SignInEmployeesAndClients
                    }
                );
            }

            if (shareAccessLevels.HasFlag(ShareAccessLevels.Employees))
            {
                list.Add(
                    new ShareAccessLevelItem
                    {
                        ShareAccessLevel = ShareAccessLevel.LoginRequiredEmployeesOnly,
                        Description = Localized.SignInEmployeesOnly
                    }
                );
            }

            return list;
        }

        /// <summary>
        /// True only for a non-null Anonymous or NameAndEmail level when isRequest is false.
        /// Example: NameAndEmail gives true, NameAndEmail with isRequest true gives false, and
        /// LoginRequired or null gives false.
        /// </summary>
        public static bool NeedToShowShareAccessLevelWarningAsError(ShareAccessLevel? shareAccessLevel, bool isRequest = false)
        {
            return shareAccessLevel != null
                ? !isRequest && (shareAccessLevel == ShareAccessLevel.Anonymous || shareAccessLevel == ShareAccessLevel.NameAndEmail)
                : false;
        }
    }
}
