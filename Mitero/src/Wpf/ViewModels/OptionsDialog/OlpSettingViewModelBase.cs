/*
 * Holds what every options page shares. The constructor resolves the settings provider and the
 * analytics service, copies eighteen settings into protected working-copy properties and builds
 * the three commands. Derived pages read and replace those copies and supply IsDefault, Save,
 * ResetToDefault and the save event, while the base decides when each command runs. Saving calls
 * Save, then the event hook, then closes the page; Use defaults calls ResetToDefault, then the
 * access level hook, then refreshes both commands.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Services;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Settings;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Messages;

namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    /// <summary>
    /// Base of the options pages. Each page edits working copies of the stored settings, taken
    /// when the page is built; Save writes them back, Cancel drops them and Use defaults resets
    /// them. Closing sends a DialogCloseMessage with the page as token.
    /// </summary>
    public abstract class OlpSettingViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Protected so that derived pages can log their save event through it.
        /// </summary>
        protected readonly IAnalyticsService analyticsService;

        protected OlpSettingViewModelBase()
        {
            // Both services come from the service locator, so the parameterless constructor needs
            // the container ready before any page is built.
            SettingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            analyticsService = Ioc.ServiceLocator.GetInstance<IAnalyticsService>();

            // Every page takes all eighteen copies, whether it edits them or not.
            var settings = SettingsProvider.OutlookSettings;
            InfoForDownload = settings.InfoForDownload;
            InfoForUpload = settings.InfoForUpload;
            InfoForEncryptedEmail = settings.InfoForEncryptedEmail;
            NotifyOnDownload = settings.NotifyOnDownload;
            NotifyOnUpload = settings.NotifyOnUpload;
            NotifyOnEncryptedEmailRead = settings.NotifyOnEncryptedEmailRead;
            MaxDownloads = settings.MaxDownloads;
            LinkExpiration = settings.LinkExpiration;
            LinkExpirationEE = settings.LinkExpirationEE;
            RequestExpiration = settings.RequestExpiration;
            RequestMask = settings.RequestMask;
            SendMask = settings.SendMask;
            UseBanner = settings.UseBanner;
            BannerHTML = settings.BannerHTML;
            AutoConvert = settings.AutoConvert;
            ConvertAboveMBs = settings.ConvertAboveMBs;
            AttachLinkToFiles = settings.AttachLinkToFiles;
            ShareLatestVersion = settings.ShareLatestVersion;

            // Save and Use defaults ask the overridable checks below whether they may run; Cancel
            // can always run.
            SaveCommand = new RelayCommand(ExecuteSaveCommand, CanExecuteSaveCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
            UseDefaultsCommand = new RelayCommand(ExecuteUseDefaultsCommand, CanExecuteUseDefaultsCommand);
        }

        protected ISettingsProvider SettingsProvider { get; }

        #region Working copies

        protected Setting<Boxed<ShareAccessLevel>> InfoForDownload { get; set; }
        protected Setting<Boxed<ShareAccessLevel>> InfoForUpload { get; set; }
        protected Setting<Boxed<ShareAccessLevel>> InfoForEncryptedEmail { get; set; }
        protected Setting<Boxed<bool>> NotifyOnDownload { get; set; }
        protected Setting<Boxed<bool>> NotifyOnUpload { get; set; }
        protected Setting<Boxed<bool>> NotifyOnEncryptedEmailRead { get; set; }
        protected Setting<Boxed<int>> MaxDownloads { get; set; }
        protected Setting<Boxed<Expiration>> LinkExpiration { get; set; }
        protected Setting<Boxed<Expiration>> LinkExpirationEE { get; set; }
        protected Setting<Boxed<Expiration>> RequestExpiration { get; set; }
        protected Setting<string> RequestMask { get; set; }
        protected Setting<string> SendMask { get; set; }
        protected Setting<Boxed<bool>> UseBanner { get; set; }
        protected Setting<string> BannerHTML { get; set; }
        protected Setting<Boxed<bool>> AutoConvert { get; set; }
        protected Setting<Boxed<int>> ConvertAboveMBs { get; set; }
        protected Setting<Boxed<bool>> AttachLinkToFiles { get; set; }
        protected Setting<Boxed<bool>> ShareLatestVersion { get; set; }

        #endregion

        /// <summary>
        /// Expiration choices allowed by the account for shares ("never" wording).
        /// </summary>
        public IEnumerable<NamedEnumValue<Expiration>> ShareExpirationList => NamedEnums.FileExpirationNever.GetValidExpirations(false);

        public RelayCommand SaveCommand { get; }

        public RelayCommand CancelCommand { get; }

        public RelayCommand UseDefaultsCommand { get; }

        /// <summary>
        /// True while the working copies hold the defaults; Use defaults is offered otherwise.
        /// </summary>
        protected abstract bool IsDefault { get; }

        /// <summary>
        /// Writes the working copies to the stored settings; false keeps the page open.
        /// </summary>
        protected abstract bool Save();

        /// <summary>
        /// Must put the default values into the working copies and raise change notifications for
        /// the bound properties, because afterwards the base refreshes only the two commands.
        /// </summary>
        protected abstract void ResetToDefault();

        /// <summary>
        /// Receives Default when the copies held the defaults at save time, and Save otherwise.
        /// </summary>
        protected abstract void SendEventToPendo(OptionsEventResult saveOption);

        /// <summary>
        /// Pages that show an access level warning refresh it here.
        /// </summary>
        protected virtual void UpdateAccessLevelMessage()
        {
        }

        /// <summary>
        /// A page that overrides this to block saving must call SaveCommand.RaiseCanExecuteChanged
        /// whenever the input it checks changes.
        /// </summary>
        protected virtual bool CanExecuteSaveCommand()
        {
            return true;
        }

        protected virtual bool CanExecuteUseDefaultsCommand()
        {
            return !IsDefault;
        }

        private void ExecuteSaveCommand()
        {
            // When Save fails, the page stays open and no event is logged.
            if (!Save())
            {
                return;
            }

            // Read after Save, this check tells whether the values just saved were the defaults:
            // not default gives Save, default gives Default.
            SendEventToPendo(CanExecuteUseDefaultsCommand() ? OptionsEventResult.Save : OptionsEventResult.Default);
            CloseDialog();
        }

        private void ExecuteCancelCommand()
        {
            CloseDialog();
        }

        private void ExecuteUseDefaultsCommand()
        {
            ResetToDefault();
            // The access level hook runs after the reset so it sees the default values.
            UpdateAccessLevelMessage();
            // Both commands are refreshed because the reset changes IsDefault and may change a
            // page's save check.
            UseDefaultsCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();
        }

        private void CloseDialog()
        {
            // The page itself is the token, so the message reaches recipients registered with this
            // page as their token.
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }
    }
}
