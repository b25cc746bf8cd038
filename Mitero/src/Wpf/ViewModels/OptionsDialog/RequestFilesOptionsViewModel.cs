/*
 * Backs the file-request page of the options dialog: the access level and upload notification
 * settings, held in the inherited InfoForUpload and NotifyOnUpload values, and the folder where
 * requested files are uploaded. The constructor picks the folder text to show from the stored
 * folder id and name; the id "box" stands for the file box. EditUploadLocationCommand opens the
 * item browser, and its callback takes the first selected item. Save writes all values to both
 * settings stores. CanExecuteUseDefaultsCommand compares against the defaults, ResetToDefault
 * restores them, and SendEventToPendo reports the saved choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Mitero.Localization;
using Mitero.Services.Analytics;
using Mitero.Services.Analytics.Events;
using Mitero.Services.Connection;
using Mitero.ShareInfo;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Messages;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.MessageBox;
using ShareFile.Api.Client.Models;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    public class RequestFilesOptionsViewModel : OlpSettingViewModelBase
    {
        #region Fields

        /// <summary>
        /// Text shown for the upload location, which may be a prompt or the file box label rather
        /// than a folder name.
        /// </summary>
        private string uploadFileLocation;
        /// <summary>
        /// Id saved with the location; "box" marks the file box, and ResetToDefault sets null when
        /// none is chosen.
        /// </summary>
        private string uploadFileLocationId;

        #endregion Fields

        public RequestFilesOptionsViewModel()
        {
            EditUploadLocationCommand = new RelayCommand(ExecuteEditUploadLocationCommand, CanExecuteEditUploadLocationCommand);
            UploadFileLocation = SettingsProvider.ShareFileSettings.RequestTargetFolderName;
            uploadFileLocationId = SettingsProvider.ShareFileSettings.RequestTargetFolderId;
            
            // CanUseFileBox is compared with true, so a null value counts as no file box; the id
            // match ignores case, so "BOX" also matches.
            if (SettingsProvider.ShareFileSettings.User.CanUseFileBox == true && "box".Equals(uploadFileLocationId, StringComparison.OrdinalIgnoreCase))
            {
                UploadFileLocation = Localized.FileBox;
            }
            else if (string.IsNullOrWhiteSpace(uploadFileLocationId) || (SettingsProvider.ShareFileSettings.User.CanUseFileBox != true && Localized.FileBox.Equals(SettingsProvider.ShareFileSettings.RequestTargetFolderName, StringComparison.OrdinalIgnoreCase)))
            {
                // Reached when the id is blank, or when the saved name is the file box label but
                // the user cannot use the file box, so the selection prompt is shown instead.
                UploadFileLocation = Localized.ClickHereToSelect;
            }
            else
            {
                UploadFileLocation = SettingsProvider.ShareFileSettings.RequestTargetFolderName;
            }
        }

        #region Properties

        public RelayCommand EditUploadLocationCommand { get; set; }

        public ShareAccessLevel AccessLevel
        {
            get
            {
                return (ShareAccessLevel)InfoForUpload.Value;
            }
            set
            {
                // The result of Set is stored back, and UseDefaultsCommand is re-queried because
                // CanExecuteUseDefaultsCommand reads InfoForUpload.
                InfoForUpload = InfoForUpload.Set(value);
                RaisePropertyChanged(nameof(AccessLevel));
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanEditSecuritySettings
        {
            get
            {
                return SettingsProvider.OutlookSettings.InfoForUpload.CanConfigure;
            }
        }

        public bool CanEditEmailNotificationSettings
        {
            get
            {
                return SettingsProvider.OutlookSettings.NotifyOnUpload.CanConfigure;
            }
        }

        public bool NotificationsOnUploads
        {
            get
            {
                return (bool)NotifyOnUpload.Value;
            }
            set
            {
                // Same pattern as AccessLevel, for NotifyOnUpload.
                NotifyOnUpload = NotifyOnUpload.Set(value);
                RaisePropertyChanged(nameof(NotificationsOnUploads));
                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        public string UploadFileLocation
        {
            get { return uploadFileLocation; }
            set
            {
                // Raises the change on every assignment, even when unchanged; it does not re-query
                // UseDefaultsCommand, so callers that change the location do that themselves.
                uploadFileLocation = value;
                RaisePropertyChanged(nameof(UploadFileLocation));
            }
        }

        private ShareAccessLevels RequestShareLinkShareAccessLevels
        {
            // With no share preferences the level set is 0, meaning no flags, and
            // AvailableShareAccessLevels is built from that.
            get { return SettingsProvider.ShareFileSettings.Account.Preferences.SharePreferences?.RequestShareLinkShareAccessLevels.Enum ?? 0; }
        }

        public IEnumerable<ShareAccessLevelItem> AvailableShareAccessLevels
        {
            get { return ShareAccessLevelItem.CreateList(RequestShareLinkShareAccessLevels); }
        }

        protected override bool IsDefault { get; } = true;

        #endregion Properties

        #region Methods

        private bool CanExecuteEditUploadLocationCommand()
        {
            return true;
        }

        /// <summary>
        /// Offline, a warning box is shown modally and the browser is not opened; online, the
        /// browser is requested with the RequestShare usage and EditUploadLocation as the callback
        /// for the chosen items.
        /// </summary>
        private void ExecuteEditUploadLocationCommand()
        {
            if (!ServiceLocator.Current.GetInstance<IConnectionService>().IsConnected())
            {
                var messageBoxHost = new MessageBoxHost(new MessageBoxViewModel
                {
                    MessageHeaderText = Localized.NetworkNotDetected,
                    MessageText = Localized.OffLineNoPreviousLogin,
                    MessageIcon = MessageBoxIconType.WarningOrange
                })
                {
                    Text = Localized.NetworkNotDetected,
                };

                messageBoxHost.ShowDialog();
            }
            else
            {
                var options = new ItemBrowserOptions
                {
                    ItemBrowserUsage = ItemBrowserUsage.RequestShare,
                };
                Messenger.Current.Send(new DisplayItemBrowserMessage(options, EditUploadLocation), this);
            }
        }

        /// <summary>
        /// Null or empty selections change nothing; only the first item is used, and an item with a
        /// null url leaves the location as it was.
        /// </summary>
        private void EditUploadLocation(IEnumerable<Item> selectedItems)
        {
            if (selectedItems != null && selectedItems.Any())
            {
                var selectedItem = selectedItems.First();

                if (selectedItem.url != null)
                {
                    uploadFileLocationId = selectedItem.Id;
                    UploadFileLocation = selectedItem.Name;
                }

                UseDefaultsCommand.RaiseCanExecuteChanged();
            }
        }

        protected override bool Save()
        {
            // Both values go back to the Outlook settings, and the location text and id to the
            // ShareFile settings, before each store is saved; the method always reports success.
            SettingsProvider.OutlookSettings.InfoForUpload = InfoForUpload;
            SettingsProvider.OutlookSettings.NotifyOnUpload = NotifyOnUpload;
            SettingsProvider.ShareFileSettings.RequestTargetFolderName = UploadFileLocation;
            SettingsProvider.ShareFileSettings.RequestTargetFolderId = uploadFileLocationId;

            SettingsProvider.OutlookSettings.Save();
            SettingsProvider.ShareFileSettings.Save();

            return true;
        }

        protected override bool CanExecuteUseDefaultsCommand()
        {
            // locationMatches is true when the location is the default, so its result is negated
            // on the last line.
            bool locationMatches;

            // Example: for a file-box user whose id is "box" and whose two settings are not local,
            // the result is false, so Use Defaults is disabled.
            if (SettingsProvider.ShareFileSettings.User.CanUseFileBox == true)
            {
                locationMatches = uploadFileLocationId == "box";
            }
            else
            {
                // The current text is compared with the saved folder name, so picking a different
                // folder before saving enables Use Defaults.
                if (uploadFileLocationId == null || SettingsProvider.ShareFileSettings.RequestTargetFolderName == Localized.FileBox)
                {
                    locationMatches = UploadFileLocation == Localized.ClickHereToSelect;
                }
                else
                {
                    locationMatches = UploadFileLocation == SettingsProvider.ShareFileSettings.RequestTargetFolderName;
                }
            }

            return InfoForUpload.IsLocal || NotifyOnUpload.IsLocal || !locationMatches;
        }

        /// <summary>
        /// Restores both settings and the location: the file box for users who can use it,
        /// otherwise the prompt with no id.
        /// </summary>
        protected override void ResetToDefault()
        {
            // AccessLevel and NotificationsOnUploads read these values, so their changes are
            // raised after each reset.
            InfoForUpload = SettingsProvider.OutlookSettings.InfoForUpload.Reset();
            RaisePropertyChanged(nameof(AccessLevel));

            NotifyOnUpload = SettingsProvider.OutlookSettings.NotifyOnUpload.Reset();
            RaisePropertyChanged(nameof(NotificationsOnUploads));

            if (SettingsProvider.ShareFileSettings.User.CanUseFileBox == true)
            {
                UploadFileLocation = Localized.FileBox;
                uploadFileLocationId = "box";
            }
            else
            {
                UploadFileLocation = Localized.ClickHereToSelect;
                uploadFileLocationId = null;
            }
        }

        protected override void SendEventToPendo(OptionsEventResult saveOption)
        {
            var properties = new Dictionary<object, object>
                {
                    { "NotifyOnUpload", NotifyOnUpload.Value },
                    { "AccessLevel", AccessLevel }
                };
            // UseFileBox is true only when the shown text equals the localized file box label
            // exactly, case included.
            properties.Add(ShareOptionsEventItemsName.UseFileBox, string.Compare(uploadFileLocation, Localized.FileBox, StringComparison.Ordinal) == 0);
            analyticsService.LogEvent(analyticsService.Events.Options.SaveOptions(OptionsEventCategory.RequestFiles, saveOption, properties));
        }
        #endregion Methods
    }
}
