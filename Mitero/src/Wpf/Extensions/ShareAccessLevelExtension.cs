/*
 * Converts the local ShareAccessLevel choice into the ShareFile API's ShareAccessLevels value
 * through a chain of equality checks, each returning on its first match.
 */
using Mitero.Wpf.Enumerations;
using ShareFile.Api.Client.Models;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Wpf.Extensions
{
    public static class ShareAccessLevelExtension
    {
        public static ShareAccessLevels ToShareAccessLevels(this ShareAccessLevel shareAccessLevel)
        {
            if (shareAccessLevel == ShareAccessLevel.LoginRequired)
                return ShareAccessLevels.LoginRequiredForAll;

            if (shareAccessLevel == ShareAccessLevel.LoginRequiredEmployeesOnly)
                return ShareAccessLevels.Employees;

            if (shareAccessLevel == ShareAccessLevel.LoginRequiredClientsAndEmployees)
                return ShareAccessLevels.ClientsAndEmployees;

            if (shareAccessLevel == ShareAccessLevel.NameAndEmail)
                return ShareAccessLevels.NameAndEmail;

            // Reached for Anonymous and for any value not matched above, so an unlisted value also
            // becomes Anonymous.
            return ShareAccessLevels.Anonymous;
        }
    }
}
