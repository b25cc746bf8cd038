/*
 * Holds the string labels attached to analytics events and maps a share access level onto one of
 * them; each constant's text equals its own name.
 */
namespace Mitero.Services.Analytics
{
    public static class GAEventLabel
    {
        /// <summary>
        /// Only four access levels get their own label, and every other value of the enum falls
        /// through to Anonymous. For example, LoginRequired gives RequireLogin, while any unlisted
        /// level gives Anonymous.
        /// </summary>
        public static string GetShareAccessLevelLabel(ShareFile.Api.Client.Models.ShareAccessLevel shareAccessLevel)
        {
            switch (shareAccessLevel)
            {
                case ShareFile.Api.Client.Models.ShareAccessLevel.LoginRequired:
                    return RequireLogin;
                case ShareFile.Api.Client.Models.ShareAccessLevel.LoginIfNotEmployee:
                    return RequireLoginEmployeesOnly;
                case ShareFile.Api.Client.Models.ShareAccessLevel.LoginIfNotInternal:
                    return RequireLoginEmployeesAndClients;
                case ShareFile.Api.Client.Models.ShareAccessLevel.UserInfoRequired:
                    return RequireUserInfo;
                default:
                    return Anonymous;
            }
        }

        public const string RequireLoginEmployeesAndClients = "RequireLoginEmployeesAndClients";
        public const string RequireLoginEmployeesOnly = "RequireLoginEmployeesOnly";
        public const string RequireLogin = "RequireLogin";
        public const string RequireUserInfo = "RequireUserInfo";
        public const string Anonymous = "Anonymous";
        public const string NoAttachments = "NoAttachments";
        public const string WithAttachments = "WithAttachments";
        public const string EncryptedEmail = "EncryptedEmail";
        public const string Share = "Share";
        public const string Available = "Available";
        public const string Unavailable = "Unavailable";
    }
}
