/*
 * Edits the share options of one message and returns a new ShareOptions when the user saves. The
 * constructor picks the starting options: the ones passed in, those from the send info, or a
 * default for encrypted or plain mail. It limits the offered access levels by account preference,
 * encryption and the login requirement, then copies each option into a backing field. BuildResult
 * turns the fields back into ShareOptions. Save and Cancel both send
 * CustomShareOptionsDialogCloseMessage with this view model as token, and only Save carries a
 * result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Services;
using Mitero.ShareInfo;
using Mitero.Wpf.Messages;
using Mitero.Wpf.Models;
using ClientShareAccessLevels = ShareFile.Api.Client.Models.ShareAccessLevels;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Wpf.ViewModels.CustomShareOptions
{
    /// <summary>
    /// Share options for one message: who may open the links, notifications, expiration, download
    /// limit, latest version and banner language. Save hands a new ShareOptions back through
    /// CustomShareOptionsDialogCloseMessage; the options passed in are not changed.
    /// </summary>
    public class CustomShareOptionsViewModel : ViewModelBase
    {
        private readonly ShareOptions original;
        private ShareAccessLevel accessLevel;
        private bool notify;
        private Expiration expiration;
        private int maxDownloads;
        private bool shareLatestVersion;
        private CultureInfo bannerCulture;

        public CustomShareOptionsViewModel(ShareOptions options, bool requireLogin, bool encrypted, SendShareInfo sendInfo = null)
        {
            var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();

            // Options passed in win over those of sendInfo; a default is used only when both are
            // null, and encrypted decides which default.
            original = options ?? sendInfo?.Options ?? (encrypted ? ShareOptions.DefaultForEncryptedEmail : ShareOptions.DefaultForSend);
            IsEncrypted = encrypted;

            // Without share preferences the allowed set is 0, with no flags set.
            var allowed = settingsProvider.ShareFileSettings.Account.Preferences.SharePreferences?.SendShareLinkShareAccessLevels.Enum ?? 0;
            if (encrypted)
            {
                // Encrypted mail offers only sign-in or the open levels, as on the options page.
                allowed = allowed.HasFlag(ClientShareAccessLevels.PasswordProtected)
                    ? ClientShareAccessLevels.RequireLoginToDownload
                    : ClientShareAccessLevels.PublicAccessToDownload;
            }

            // CreateList turns the allowed flag set into the list of offered levels.
            var levels = ShareAccessLevelItem.CreateList(allowed);
            if (requireLogin)
            {
                // Drops Anonymous and NameAndEmail, the two levels that set no login flag.
                levels = levels.Where(l => l.ShareAccessLevel != ShareAccessLevel.Anonymous && l.ShareAccessLevel != ShareAccessLevel.NameAndEmail);
            }

            AvailableShareAccessLevels = levels.ToList();
            ExpirationOptions = NamedEnums.FileExpirationNever.GetValidExpirations(false).ToList();
            CultureList = Ioc.ServiceLocator.GetInstance<ICultureService>().AvailableCultures;

            accessLevel = ToAccessLevel(original);
            // If the stored level is not offered, the first offered level is used; First throws if
            // the list is empty.
            if (AvailableShareAccessLevels.All(l => l.ShareAccessLevel != accessLevel))
            {
                accessLevel = AvailableShareAccessLevels.First().ShareAccessLevel;
            }

            notify = original.Notify;
            // Converted to one of the named Expiration choices; BuildResult turns it back into a
            // date.
            expiration = FileExpiration.GetExpirationFromDateTime(original.Expiration);
            maxDownloads = original.MaxDL;
            shareLatestVersion = original.ShareLatestVersion;
            bannerCulture = original.ResolveBannerCulture();

            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
        }

        public bool IsEncrypted { get; }

        /// <summary>
        /// Encrypted mail never shares the latest version, and BuildResult enforces this even if
        /// ShareLatestVersion is left true.
        /// </summary>
        public bool CanShareLatestVersion => !IsEncrypted;

        public IList<ShareAccessLevelItem> AvailableShareAccessLevels { get; }

        public IList<NamedEnumValue<Expiration>> ExpirationOptions { get; }

        public IDictionary<CultureInfo, string> CultureList { get; }

        public ShareAccessLevel AccessLevel
        {
            get => accessLevel;
            set => Set(ref accessLevel, value);
        }

        public bool Notify
        {
            get => notify;
            set => Set(ref notify, value);
        }

        public Expiration Expiration
        {
            get => expiration;
            set => Set(ref expiration, value);
        }

        /// <summary>
        /// Downloads per recipient; ShareOptions turns values below 1 into unlimited.
        /// </summary>
        public int MaxDownloads
        {
            get => maxDownloads;
            set => Set(ref maxDownloads, value);
        }

        public bool ShareLatestVersion
        {
            get => shareLatestVersion;
            set => Set(ref shareLatestVersion, value);
        }

        public CultureInfo BannerCulture
        {
            get => bannerCulture;
            set => Set(ref bannerCulture, value);
        }

        public RelayCommand SaveCommand { get; }

        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// The options as edited; what the rest of the message's options held is kept.
        /// </summary>
        public ShareOptions BuildResult()
        {
            // Each access level sets at most one of the login or info flags, and Anonymous sets
            // none. CreateAliases follows LoginRequired only.
            return new ShareOptions
            {
                CreateAliases = AccessLevel == ShareAccessLevel.LoginRequired,
                RequireLogin = AccessLevel == ShareAccessLevel.LoginRequired,
                RequireLoginEmployeesOnly = AccessLevel == ShareAccessLevel.LoginRequiredEmployeesOnly,
                RequireLoginEmployeesAndClients = AccessLevel == ShareAccessLevel.LoginRequiredClientsAndEmployees,
                RequireInfo = AccessLevel == ShareAccessLevel.NameAndEmail,
                Notify = Notify,
                Expiration = FileExpiration.GetExpirationDate(Expiration),
                MaxDL = MaxDownloads,
                TargetFolder = original.TargetFolder,
                ShareAccessRight = original.ShareAccessRight,
                ShareLatestVersion = CanShareLatestVersion && ShareLatestVersion,
                BannerCulture = BannerCulture,
            };
        }

        /// <summary>
        /// Checks the flags in a fixed order, so when several are set the first match wins.
        /// Example: RequireLogin and RequireInfo both true gives LoginRequired.
        /// </summary>
        private static ShareAccessLevel ToAccessLevel(ShareOptions options)
        {
            if (options.RequireLogin)
            {
                return ShareAccessLevel.LoginRequired;
            }

            if (options.RequireLoginEmployeesOnly)
            {
                return ShareAccessLevel.LoginRequiredEmployeesOnly;
            }

            if (options.RequireLoginEmployeesAndClients)
            {
                return ShareAccessLevel.LoginRequiredClientsAndEmployees;
            }

            return options.RequireInfo ? ShareAccessLevel.NameAndEmail : ShareAccessLevel.Anonymous;
        }

        private void ExecuteSaveCommand()
        {
            // The result is built when Save runs, from the field values at that moment.
            Messenger.Current.Send(new CustomShareOptionsDialogCloseMessage { Success = true, Result = BuildResult() }, this);
        }

        private void ExecuteCancelCommand()
        {
            // Result stays unset here; Success false marks the cancel.
            Messenger.Current.Send(new CustomShareOptionsDialogCloseMessage { Success = false }, this);
        }
    }
}
