using System;
using System.Globalization;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Services;
using Mitero.Wpf.Enumerations;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;

namespace Mitero.ShareInfo
{
    /// <summary>
    /// Container for options configured for shares.
    /// </summary>
    public class ShareOptions
    {
        /// <summary>
        /// Max download value representing unlimited downloads.
        /// </summary>
        public const int UnlimitedDownloads = -1;

        /// <summary>
        /// Holds 0 until MaxDL is first assigned; only the setter maps values below 1 to
        /// UnlimitedDownloads.
        /// </summary>
        private int maxDL;

        /// <summary>
        /// Gets or sets a value indicating whether to create aliases for the recipients.
        /// </summary>
        public bool CreateAliases { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether a login is required.
        /// </summary>
        public bool RequireLogin { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether return files can be uploaded only by employees.
        /// </summary>
        /// <remarks>If set to true, <see cref="RequireLogin"/> and <see cref="RequireLoginEmployeesAndClients"/> should be false.</remarks>
        public bool RequireLoginEmployeesOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether return files can be uploaded by both employees or clients.
        /// </summary>
        /// <remarks>If set to true, <see cref="RequireLogin"/> and <see cref="RequireLoginEmployeesOnly"/> should be false.</remarks>
        public bool RequireLoginEmployeesAndClients { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to require information or not.
        /// </summary>
        public bool RequireInfo { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to notify the sender of activity.
        /// </summary>
        public bool Notify { get; set; }

        /// <summary>
        /// Gets or sets the expiration date value.
        /// </summary>
        /// <remarks>Use <see cref="DateTime"/> as opposed to <see cref="DateTimeOffset"/> because <see cref="ShareOptions"/> is serialized and
        /// <see cref="DateTimeOffset.Offset"/> was changing.</remarks>
        public DateTime Expiration { get; set; }

        /// <summary>
        /// Gets or sets the target folder id.
        /// </summary>
        public string TargetFolder { get; set; }

        /// <summary>
        /// Gets or sets the banner <see cref="CultureInfo"/> to be displayed for the <see cref="ShareInfoBase"/>.
        /// </summary>
        public CultureInfo BannerCulture { get; set; }

        /// <summary>
        /// Gets a value indicating whether the share is marked for view only.
        /// </summary>
        public bool ViewOnly
        {
            get
            {
                // With no ShareAccessRight the type is null and ViewOnly is false.
                var accessRight = this.ShareAccessRight?.AccessRightType;
                var defaultRight = ShareFile.Api.Client.Models.ShareAccessRightType.None;

                // True only when the access right type is None. ViewOnly has no setter, so
                // Json.NET writes it but ignores it on load; it always follows ShareAccessRight.
                return accessRight.HasValue && accessRight.Value == defaultRight;
            }
        }

        /// <summary>
        /// Gets or sets the access right of the share recipients.
        /// </summary>
        public ShareFile.Api.Client.Models.ShareAccessRight ShareAccessRight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to share the latest version of the file.
        /// </summary>
        public bool ShareLatestVersion { get; set; }

        /// <summary>
        /// Gets or sets the max download value.
        /// </summary>
        public int MaxDL
        {
            get { return this.maxDL; }
            // Any value below 1 becomes UnlimitedDownloads: 0 or -5 give -1, while 3 stays 3.
            // Json.NET deserialization goes through this setter too.
            set { this.maxDL = value < 1 ? ShareOptions.UnlimitedDownloads : value; }
        }

        /// <summary>
        /// Gets or sets the language override setting value.
        /// <para>This is an alternate setter to allow json deserialization.</para>
        /// </summary>
        public string LanguageOverride
        {
            // Setter only: Json.NET reads this from incoming JSON but never writes it, so the
            // value survives only as BannerCulture.
            set
            {
                // Null or blank input leaves BannerCulture unchanged.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                // An unknown culture name throws CultureNotFoundException out of the setter and so
                // out of deserialization.
                CultureInfo overridden = CultureInfo.GetCultureInfo(value);

                // CultureInfo has no == overload, so this compares references. A culture that is
                // the plugin's banner culture is not stored; ResolveBannerCulture falls back to
                // that same setting.
                CultureInfo cultureToSet =
                    overridden != null && overridden != Ioc.ServiceLocator.GetInstance<ISettingsProvider>().PluginSettings.BannerResourceCulture
                        ? overridden
                        : null;

                if (cultureToSet != null)
                {
                    this.BannerCulture = cultureToSet;
                }
            }
        }

        /// <summary>
        /// Gets the default share options for a encrypted email.
        /// </summary>
        public static ShareOptions DefaultForEncryptedEmail
        {
            get
            {
                // Each get reads the current settings and builds a new instance, so settings
                // changes show up on the next call.
                var settings = Ioc.ServiceLocator.GetInstance<ISettingsProvider>().OutlookSettings;

                // Each access level sets at most one of RequireLogin and RequireInfo; the employee
                // login flags are always false for encrypted email. CreateAliases follows
                // RequireLogin.
                return new ShareOptions
                {
                    CreateAliases = (ShareAccessLevel)settings.InfoForEncryptedEmail.Value == ShareAccessLevel.LoginRequired,
                    RequireLogin = (ShareAccessLevel)settings.InfoForEncryptedEmail.Value == ShareAccessLevel.LoginRequired,
                    RequireLoginEmployeesOnly = false,
                    RequireLoginEmployeesAndClients = false,
                    RequireInfo = (ShareAccessLevel)settings.InfoForEncryptedEmail.Value == ShareAccessLevel.NameAndEmail,
                    Notify = (bool)settings.NotifyOnEncryptedEmailRead.Value,
                    Expiration = FileExpiration.GetExpirationDate((Expiration)settings.LinkExpirationEE.Value),
                    MaxDL = (int)settings.MaxDownloadsEE.Value,
                };
            }
        }

        /// <summary>
        /// Gets the default share options for a send.
        /// </summary>
        public static ShareOptions DefaultForSend
        {
            get
            {
                var settings = Ioc.ServiceLocator.GetInstance<ISettingsProvider>().OutlookSettings;

                // One access level maps to at most one of the login and info flags; CreateAliases
                // follows RequireLogin. ShareLatestVersion is filled only for sends.
                return new ShareOptions
                {
                    CreateAliases = (ShareAccessLevel)settings.InfoForDownload.Value == ShareAccessLevel.LoginRequired,
                    RequireLogin = (ShareAccessLevel)settings.InfoForDownload.Value == ShareAccessLevel.LoginRequired,
                    RequireLoginEmployeesOnly = (ShareAccessLevel)settings.InfoForDownload.Value == ShareAccessLevel.LoginRequiredEmployeesOnly,
                    RequireLoginEmployeesAndClients = (ShareAccessLevel)settings.InfoForDownload.Value == ShareAccessLevel.LoginRequiredClientsAndEmployees,
                    RequireInfo = (ShareAccessLevel)settings.InfoForDownload.Value == ShareAccessLevel.NameAndEmail,
                    Notify = (bool)settings.NotifyOnDownload.Value,
                    Expiration = FileExpiration.GetExpirationDate((Expiration)settings.LinkExpiration.Value),
                    MaxDL = (int)settings.MaxDownloads.Value,
                    ShareLatestVersion = (bool)settings.ShareLatestVersion.Value,
                };
            }
        }

        /// <summary>
        /// Gets the default share options for a request.
        /// </summary>
        public static ShareOptions DefaultForRequest
        {
            get
            {
                var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
                var settings = settingsProvider.OutlookSettings;

                // Uses the same MaxDownloads setting as DefaultForSend, and is the only default
                // that fills TargetFolder.
                return new ShareOptions
                {
                    CreateAliases = (ShareAccessLevel)settings.InfoForUpload.Value == ShareAccessLevel.LoginRequired,
                    RequireLogin = (ShareAccessLevel)settings.InfoForUpload.Value == ShareAccessLevel.LoginRequired,
                    RequireLoginEmployeesOnly = (ShareAccessLevel)settings.InfoForUpload.Value == ShareAccessLevel.LoginRequiredEmployeesOnly,
                    RequireLoginEmployeesAndClients = (ShareAccessLevel)settings.InfoForUpload.Value == ShareAccessLevel.LoginRequiredClientsAndEmployees,
                    RequireInfo = (ShareAccessLevel)settings.InfoForUpload.Value == ShareAccessLevel.NameAndEmail,
                    Notify = (bool)settings.NotifyOnUpload.Value,
                    Expiration = FileExpiration.GetExpirationDate((Expiration)settings.RequestExpiration.Value),
                    MaxDL = (int)settings.MaxDownloads.Value,
                    TargetFolder = settingsProvider.ShareFileSettings.RequestTargetFolderId,
                };
            }
        }

        /// <summary>
        /// Deserialize the string into an instance of <see cref="ShareOptions"/>.
        /// </summary>
        /// <param name="serializedString">Serialized string.</param>
        /// <returns>Returns <c>ShareOptions</c> instance.</returns>
        public static ShareOptions Deserialize(string serializedString)
        {
            // Only null and empty are rejected; whitespace reaches Json.NET, and the text "null"
            // yields a null result.
            if (string.IsNullOrEmpty(serializedString))
            {
                throw new ArgumentException("String null or empty", "serializedString");
            }

            return JsonConvert.DeserializeObject<ShareOptions>(serializedString);
        }

        /// <summary>
        /// Serialize this instance into json.
        /// </summary>
        /// <returns>Returns serialized string.</returns>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns the resolved <see cref="CultureInfo"/> to use.
        /// </summary>
        /// <returns>Returns the resolved <see cref="CultureInfo"/> to use.</returns>
        public CultureInfo ResolveBannerCulture()
        {
            // Order: this share's BannerCulture, then the plugin banner culture, then the current
            // resource culture.
            return this.BannerCulture ?? Ioc.ServiceLocator.GetInstance<ISettingsProvider>().PluginSettings.BannerResourceCulture ??
                   Ioc.ServiceLocator.GetInstance<ICultureService>().CurrentResourceCulture;
        }

        /// <summary>
        /// Gets the SF share access level from the share options.
        /// </summary>
        /// <returns>Returns ShareAccessLevel.</returns>
        public ShareFile.Api.Client.Models.ShareAccessLevel GetShareAccessLevel()
        {
            // Check order sets precedence when several flags are set: RequireLogin, employees
            // only, clients and employees, then RequireInfo. With none set the share is open to
            // Anyone.
            if (this.RequireLogin)
            {
                return ShareFile.Api.Client.Models.ShareAccessLevel.LoginRequired;
            }

            if (this.RequireLoginEmployeesOnly)
            {
                return ShareFile.Api.Client.Models.ShareAccessLevel.LoginRequiredEmployeesOnly;
            }

            if (this.RequireLoginEmployeesAndClients)
            {
                return ShareFile.Api.Client.Models.ShareAccessLevel.LoginRequiredClientsAndEmployees;
            }

            if (this.RequireInfo)
            {
                return ShareFile.Api.Client.Models.ShareAccessLevel.NameAndEmail;
            }

            return ShareFile.Api.Client.Models.ShareAccessLevel.Anyone;
        }
    }
}
