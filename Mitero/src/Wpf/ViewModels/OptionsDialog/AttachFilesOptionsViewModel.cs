/*
 * Options page for the sharing settings of attached files: download access level, download
 * notifications, maximum downloads and share-latest-version. It edits local Setting copies held by
 * the base class (InfoForDownload, NotifyOnDownload, MaxDownloads, ShareLatestVersion). Each
 * setter stores the result of Set back into its copy, raises change notifications and re-evaluates
 * UseDefaultsCommand. Save writes the copies onto the Outlook settings and persists them,
 * ResetToDefault restores them, and SendEventToPendo reports the chosen values to the analytics
 * service. The access-level warning text and error flag are recomputed whenever the access level
 * changes.
 */
using System.Collections.Generic;
using Mitero.Services.Analytics.Events;
using Mitero.Settings;
using GalaSoft.MvvmLight.Command;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Models;
using ShareFile.Api.Client.Models;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    public class AttachFilesOptionsViewModel : OlpSettingViewModelBase
    {
        /// <summary>
        /// True only when none of the three settings has a local override and share-latest-version
        /// is on. A user-set maximum download count, for example, makes it false.
        /// </summary>
        protected override bool IsDefault =>
            !this.InfoForDownload.IsLocal &&
            !this.NotifyOnDownload.IsLocal &&
            !this.MaxDownloads.IsLocal
            && (bool)this.ShareLatestVersion.Value;

        /// <summary>
        /// Both read the live Outlook settings, not the local copies, so they report whether each
        /// setting may be configured and ignore edits made on this page.
        /// </summary>
        public bool CanEditSecuritySettings => this.SettingsProvider.OutlookSettings.InfoForDownload.CanConfigure;
        public bool CanModifyNotificationSetting => this.SettingsProvider.OutlookSettings.NotifyOnDownload.CanConfigure;

        public bool ShowShareAccessLevelWarningAsError
        {
            get => ShareAccessLevelItem.NeedToShowShareAccessLevelWarningAsError(this.AccessLevel);
        }

        public string ShareAccessLevelWarning
        {
            get => AccessLevelWarnings.GetWarningString(this.AccessLevel, ShareAccessRightType.Download);
        }

        /// <summary>
        /// Re-raises both derived warning properties so the view queries them again; the
        /// AccessLevel setter calls this after every change.
        /// </summary>
        protected override void UpdateAccessLevelMessage()
        {
            this.RaisePropertyChanged(nameof(this.ShowShareAccessLevelWarningAsError));
            this.RaisePropertyChanged(nameof(this.ShareAccessLevelWarning));
        }

        public ShareAccessLevel AccessLevel
        {
            // The cast targets the enum alias from Mitero.Wpf.Enumerations, which the using alias
            // at the top picks over the API model type of the same name.
            get => (ShareAccessLevel)this.InfoForDownload.Value;
            set
            {
                // The result of Set is stored back into the local copy. Nothing reaches the
                // Outlook settings until Save.
                this.InfoForDownload = this.InfoForDownload.Set(value);
                this.RaisePropertyChanged(nameof(this.AccessLevel));
                this.UseDefaultsCommand.RaiseCanExecuteChanged();
                this.UpdateAccessLevelMessage();
            }
        }

        public bool NotificationsOnDownloads
        {
            get => (bool) this.NotifyOnDownload.Value;
            set
            {
                this.NotifyOnDownload = this.NotifyOnDownload.Set(value);
                this.RaisePropertyChanged(nameof(this.NotificationsOnDownloads));
                this.UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public bool SelectedShareLatestVersion
        {
            get => (bool)this.ShareLatestVersion.Value;
            set
            {
                this.ShareLatestVersion = this.ShareLatestVersion.Set(value);
                this.RaisePropertyChanged(nameof(this.SelectedShareLatestVersion));
                this.UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        private ShareAccessLevels SendShareLinkShareAccessLevels
        {
            get
            {
                // If SharePreferences is null, enumOrNull is null and GetValueOrDefault returns
                // the default ShareAccessLevels value.
                var enumOrNull = this.SettingsProvider.ShareFileSettings.Account.Preferences.SharePreferences?.SendShareLinkShareAccessLevels.Enum;
                return enumOrNull.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Built again from the account's allowed levels each time it is read.
        /// </summary>
        public IEnumerable<ShareAccessLevelItem> AvailableShareAccessLevels => ShareAccessLevelItem.CreateList(this.SendShareLinkShareAccessLevels);

        /// <summary>
        /// All four copies are assigned first, then one Save persists them together. The method
        /// always reports success.
        /// </summary>
        protected override bool Save()
        {
            this.SettingsProvider.OutlookSettings.InfoForDownload = this.InfoForDownload;
            this.SettingsProvider.OutlookSettings.NotifyOnDownload = this.NotifyOnDownload;
            this.SettingsProvider.OutlookSettings.MaxDownloads = this.MaxDownloads;
            this.SettingsProvider.OutlookSettings.ShareLatestVersion = this.ShareLatestVersion;

            this.SettingsProvider.OutlookSettings.Save();

            return true;
        }

        protected override void ResetToDefault()
        {
            // Each local copy is replaced with the reset value of the stored Outlook setting, and
            // each is followed by a change notification for the property the view binds to.
            this.InfoForDownload = this.SettingsProvider.OutlookSettings.InfoForDownload.Reset();
            this.RaisePropertyChanged(nameof(this.AccessLevel));

            this.NotifyOnDownload = this.SettingsProvider.OutlookSettings.NotifyOnDownload.Reset();
            this.RaisePropertyChanged(nameof(this.NotificationsOnDownloads));

            this.MaxDownloads = this.SettingsProvider.OutlookSettings.MaxDownloads.Reset();
            this.RaisePropertyChanged(nameof(this.MaxDownloads));

            // Uses Set(true) rather than Reset, which matches IsDefault's requirement that
            // share-latest-version be on.
            this.ShareLatestVersion = this.SettingsProvider.OutlookSettings.ShareLatestVersion.Set(true);
            this.RaisePropertyChanged(nameof(this.SelectedShareLatestVersion));
        }

        protected override void SendEventToPendo(OptionsEventResult saveOption)
        {
            // AccessLevel is logged as the enum, while the other entries are the raw setting
            // values.
            var attachFileSettings = new Dictionary<object, object>
            {
                {"NotifyOnDownload", this.NotifyOnDownload.Value},
                {"MaxDownloads", this.MaxDownloads.Value},
                {"AccessLevel", this.AccessLevel},
                {"ShareLatestVersion", this.ShareLatestVersion.Value}
            };

            var attachFilesEvent =
                this.analyticsService.Events.Options.SaveOptions(OptionsEventCategory.AttachFiles, saveOption,
                    attachFileSettings);

            this.analyticsService.LogEvent(attachFilesEvent);
        }
    }
}
