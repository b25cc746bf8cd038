/*
 * Edits three encrypted-email settings (share access level, notification on read and link
 * expiration) on the working copies InfoForEncryptedEmail, NotifyOnEncryptedEmailRead and
 * LinkExpirationEE, and writes them back to OutlookSettings only in Save. Each bound property's
 * setter replaces its working copy with the result of Set, raises change notifications and makes
 * UseDefaultsCommand re-query CanExecute. IsDefault depends only on whether any working copy is
 * local. ResetToDefault rebuilds all three copies from the stored settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mitero.Services;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Settings;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    public class EncryptedEmailOptionsViewModel : OlpSettingViewModelBase
    {
        #region Properties

        public bool CanEditLoginRequirements
        {
            // These CanEdit flags read CanConfigure from the stored OutlookSettings, not from the
            // working copies being edited.
            get { return SettingsProvider.OutlookSettings.InfoForEncryptedEmail.CanConfigure; }
        }

        public bool CanEditNotificationSettings
        {
            get { return SettingsProvider.OutlookSettings.NotifyOnEncryptedEmailRead.CanConfigure; }
        }

        public bool CanEditLinkExpiration
        {
            get { return SettingsProvider.OutlookSettings.LinkExpirationEE.CanConfigure; }
        }

        #region ShareAccessLevel

        public bool ShowShareAccessLevelWarningAsError
        {
            // Both warning properties are computed from AccessLevel, which is why
            // UpdateAccessLevelMessage re-raises them whenever the level changes.
            get { return ShareAccessLevelItem.NeedToShowShareAccessLevelWarningAsError(AccessLevel); }
        }

        public string ShareAccessLevelWarning
        {
            get { return AccessLevelWarnings.GetWarningString(AccessLevel); }
        }

        #endregion

        /// <summary>
        /// if we are not "default", we need to start displaying the default reset button
        /// </summary>
        protected override bool IsDefault
        {
            get
            {
                // Returns false as soon as any one of the three working copies reports IsLocal,
                // and true only when none of them does.
                if (LinkExpirationEE.IsLocal ||
                    InfoForEncryptedEmail.IsLocal ||
                    NotifyOnEncryptedEmailRead.IsLocal)
                {
                    return false;
                }

                return true;
            }
        }

        protected override void UpdateAccessLevelMessage()
        {
            //setup changes for the different properties that are changed
            RaisePropertyChanged("ShowShareAccessLevelWarningAsError");
            RaisePropertyChanged("ShareAccessLevelWarning");
        }

        public ShareAccessLevel AccessLevel
        {
            // Value is untyped, so it is unboxed here to the access-level enum.
            get { return (ShareAccessLevel)InfoForEncryptedEmail.Value; }
            set
            {
                // Set returns a new setting that replaces the working copy, and the stored setting
                // stays as it was until Save.
                InfoForEncryptedEmail = InfoForEncryptedEmail.Set(value);
                RaisePropertyChanged("AccessLevel");
                // The edit can change IsDefault, so the command is asked to re-evaluate
                // CanExecute.
                UseDefaultsCommand.RaiseCanExecuteChanged();
                // Only this setter refreshes the warning text, because only the access level feeds
                // it.
                this.UpdateAccessLevelMessage();
            }
        }

        public bool NotificationsOnEmailRead
        {
            // This unboxing cast throws if the stored Value is not a bool.
            get { return (bool)NotifyOnEncryptedEmailRead.Value; }
            set
            {
                NotifyOnEncryptedEmailRead = NotifyOnEncryptedEmailRead.Set(value);
                RaisePropertyChanged("NotificationsOnEmailRead");
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public string SelectedExpirationValue
        {
            get { return NamedEnum<Expiration>.GetExpirationValueString(LinkExpirationEE.Value, NamedEnums.FileExpirationNever, false); }
            set
            {
                // The incoming string is matched against each list item's Value.ToString(), and
                // the first match is taken.
                var selectedType = ShareExpirationList.FirstOrDefault(i => i.Value.ToString().Equals(value));
                // If nothing matches, the expiration setting is left unchanged.
                if (selectedType != null)
                {
                    LinkExpirationEE = LinkExpirationEE.Set(selectedType.Value);
                }

                // This is raised even when nothing matched, so the bound view reads the getter
                // again and shows the stored value.
                RaisePropertyChanged("SelectedExpirationValue");
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public IEnumerable<ShareAccessLevelItem> AvailableShareAccessLevels
        {
            // If the account's Send Share Link levels include PasswordProtected,
            // RequireLoginToDownload is passed to CreateList. Otherwise PublicAccessToDownload is
            // passed. A null SharePreferences makes the whole test null, so it also gives
            // PublicAccessToDownload.
            get { return ShareAccessLevelItem.CreateList(SettingsProvider.ShareFileSettings.Account.Preferences.SharePreferences?.SendShareLinkShareAccessLevels.Enum.GetValueOrDefault().HasFlag(ShareFile.Api.Client.Models.ShareAccessLevels.PasswordProtected) == true ? ShareFile.Api.Client.Models.ShareAccessLevels.RequireLoginToDownload : ShareFile.Api.Client.Models.ShareAccessLevels.PublicAccessToDownload); } // Filter access levels allowed for Send Share Link: Encrypted Emails should only have the values allowed on Send Share Link
        }

        #endregion

        #region Methods

        /// <summary>
        /// save the changes that we have to encrypted email options
        /// </summary>
        protected override bool Save()
        {
            // Copies the three working values into the stored settings and then persists them. The
            // method returns true in every case.
            SettingsProvider.OutlookSettings.InfoForEncryptedEmail = InfoForEncryptedEmail;
            SettingsProvider.OutlookSettings.NotifyOnEncryptedEmailRead = NotifyOnEncryptedEmailRead;
            SettingsProvider.OutlookSettings.LinkExpirationEE = LinkExpirationEE;
            SettingsProvider.OutlookSettings.Save();
            return true;
        }

        /// <summary>
        /// reset the options to their default values
        /// </summary>
        protected override void ResetToDefault()
        {
            // Each copy is rebuilt from the stored setting's Reset rather than from the current
            // working copy, with one notification per bound property.
            LinkExpirationEE = SettingsProvider.OutlookSettings.LinkExpirationEE.Reset();
            RaisePropertyChanged("SelectedExpirationValue");

            InfoForEncryptedEmail = SettingsProvider.OutlookSettings.InfoForEncryptedEmail.Reset();
            RaisePropertyChanged("AccessLevel");

            NotifyOnEncryptedEmailRead = SettingsProvider.OutlookSettings.NotifyOnEncryptedEmailRead.Reset();
            RaisePropertyChanged("NotificationsOnEmailRead");
        }

        protected override void SendEventToPendo(OptionsEventResult saveOption)
        {
            // AccessLevel goes in as the enum value, while the other two go in as their raw
            // setting values.
            Dictionary<object, object> parameters = new Dictionary<object, object>
            {
                {"NotifyOnEncryptedEmailRead", NotifyOnEncryptedEmailRead.Value},
                {"AccessLevel", AccessLevel},
                {"LinkExpirationEE", LinkExpirationEE.Value}
            };
            analyticsService.LogEvent(analyticsService.Events.Options.SaveOptions(OptionsEventCategory.EncryptEmail, saveOption, parameters));
        }

        #endregion
    }
}
