/*
 * Drives the main options dialog, showing the signed-in user and account name plus five read-only
 * summaries built from the settings provider. Each edit command opens a child view through the
 * messenger and registers for that child's close message. When the close message arrives, the
 * handler unregisters and rebuilds every summary, so the summaries reflect whatever the child
 * saved. OK and log-out close this dialog by sending a close message tagged with this instance;
 * log-out first sends a user-initiated logout message.
 */
namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows.Controls;

    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;

    using Localization;

    using Mitero.Messages;
    using Mitero.Services;
    using Mitero.Services.Analytics;
    using Mitero.Wpf.Messages;
    using Mitero.Extensions;
    using Mitero.Settings;
    using Mitero.Wpf.Enumerations;
    using Mitero.Wpf.Views.OptionsDialog;

    using ShareFile.Api.Client.Security.Authentication.OAuth2;

    public class OptionsDialogViewModel : ViewModelBase
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly ICultureService cultureService;
        private readonly IAnalyticsService analyticsService;
        private string userName;
        private string accountName;

        public RelayCommand LogOutCommand { get; set; }
        public RelayCommand HelpCommand { get; set; }
        public RelayCommand GeneralEditCommand { get; set; }
        public RelayCommand AttachCommand { get; set; }
        public RelayCommand RequestCommand { get; set; }
        public RelayCommand EncryptCommand { get; set; }
        public RelayCommand LinkCommand { get; set; }
        public RelayCommand OkCommand { get; set; }
        public RelayCommand LearnMoreCommand { get; set; }

        public string UserName
        {
            get => userName;
            set => Set(ref userName, value);
        }

        public string AccountName
        {
            get => accountName;
            set => Set(ref accountName, value);
        }
        /// <summary>
        /// Computed from the stored settings on each access, and not re-announced when the
        /// summaries are rebuilt.
        /// </summary>
        public bool ShowUpdateMessage => this.settingsProvider.PluginSettings.ShouldDisplayUpdateInstalled;

        /// <summary>
        /// A null preference yields false through GetValueOrDefault.
        /// </summary>
        public bool ShowEncryptedEmail =>
            this.settingsProvider.ShareFileSettings.Account.Preferences.EnableEncryptedEmailForOutlookPlugin.GetValueOrDefault();

        /// <summary>
        /// The summary collections are created once and are cleared and refilled in place, so
        /// bindings keep the same instances.
        /// </summary>
        public ObservableCollection<string> GeneralSummary { get; set; } =
            new ObservableCollection<string>();

        public ObservableCollection<string> AttachSummary { get; set; } =
            new ObservableCollection<string>();

        public ObservableCollection<string> RequestSummary { get; set; } 
            = new ObservableCollection<string>();

        public ObservableCollection<string> EncryptSummary { get; set; } =
            new ObservableCollection<string>();

        public ObservableCollection<string> LinkSummary { get; set; } =
            new ObservableCollection<string>();

        public OptionsDialogViewModel()
        {
            // Services are resolved from the service locator before any command or summary reads
            // them.
            this.settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            this.cultureService = Ioc.ServiceLocator.GetInstance<ICultureService>();
            this.analyticsService = Ioc.ServiceLocator.GetInstance<IAnalyticsService>();

            this.HelpCommand = new RelayCommand(this.ExecuteHelpCommand);
            this.LogOutCommand = new RelayCommand(this.ExecuteLogOutCommand);
            this.GeneralEditCommand = new RelayCommand(this.ExecuteGeneralEditCommand);
            this.AttachCommand = new RelayCommand(this.ExecuteAttachCommand);
            this.RequestCommand = new RelayCommand(this.ExecuteRequestCommand);
            this.EncryptCommand = new RelayCommand(this.ExecuteEncryptCommand);
            this.LinkCommand = new RelayCommand(this.ExecuteLinkCommand);
            this.OkCommand = new RelayCommand(this.ExecuteOkCommand);
            this.LearnMoreCommand = new RelayCommand(this.ExecuteLearnMoreCommand);
            this.UserName = this.settingsProvider.ShareFileSettings.User.Username;
            // AccountName joins the subdomain with the control plane only when one is present. For
            // example, subdomain "sub" and control plane "plane" give "sub.plane", while an empty
            // or null control plane gives just "sub".
            var subdomainPlusControlPlane = !string.IsNullOrEmpty(this.settingsProvider.AuthSettings.Token.ApplicationControlPlane)
                ? $".{this.settingsProvider.AuthSettings.Token.ApplicationControlPlane}"
                : string.Empty;
            this.AccountName = this.settingsProvider.AuthSettings.Token.Subdomain + subdomainPlusControlPlane;
            // Summaries are filled once here and again after each child dialog closes.
            this.PopulateSummaries();
        }

        private void ExecuteOkCommand()
        {
            this.CloseDialog();
        }

        private void ExecuteHelpCommand()
        {
            // The help view opens through the same path as the option views, so closing it also
            // rebuilds the summaries.
            this.analyticsService.LogEvent(this.analyticsService.Events.Options.Help);
            this.ShowDialog(new HelpOptionsView(), Localized.Help);
        }

        private void ExecuteLogOutCommand()
        {
            // UserInitiated marks the logout as coming from the user's command, and the dialog
            // closes right after sending.
            Messenger.Current.Send(new LogoutUserMessage
            {
                UserInitiated = true
            });
            this.CloseDialog();
        }

        private void ShowDialog(UserControl view, string title)
        {
            // The close registration uses the child view's DataContext as its token, so only a
            // close message sent with that view model as token reaches OnChildDialogClose.
            // Registering before the open message is sent means the close cannot be missed. The
            // open message carries this instance as its token.
            Messenger.Current.Register<DialogCloseMessage>(this, view.DataContext, this.OnChildDialogClose);
            Messenger.Current.Send(new OpenChildDialogMessage(view, title), this);
        }

        private void OnChildDialogClose(DialogCloseMessage message)
        {
            // Removes every DialogCloseMessage registration of this instance, so no handler is
            // left behind for a closed child and the next ShowDialog starts with a fresh
            // registration.
            Messenger.Current.Unregister<DialogCloseMessage>(this);
            this.PopulateSummaries();
        }

        private void ExecuteLinkCommand()
        {
            this.ShowDialog(new LinkInsertionOptionsView(), Localized.InsertingLinks);
        }

        private void ExecuteEncryptCommand()
        {
            this.ShowDialog(new EncryptedEmailOptionsView(), Localized.EncryptedEmail);
        }

        private void ExecuteRequestCommand()
        {
            this.ShowDialog(new RequestFilesOptionsView(), Localized.RequestingFiles);
        }

        private void ExecuteAttachCommand()
        {
            this.ShowDialog(new AttachFilesOptionsView(), Localized.AttachingFiles);
        }

        private void ExecuteGeneralEditCommand()
        {
            this.ShowDialog(new GeneralOptionsView(), Localized.General);
        }

        private void ExecuteLearnMoreCommand()
        {
            // Opens a fixed help web page through the default handler for web addresses.
            Process.Start("https://docs.sharefile.com/en-us/sharefile/sharefile-app/sharefile-for-outlook");
        }

        /// <summary>
        /// Rebuilds all five summaries; each method clears and fills only its own collection, so
        /// the order does not matter.
        /// </summary>
        private void PopulateSummaries()
        {
            this.SetGeneralSummary();
            this.SetAttachSummary();
            this.SetRequestSummary();
            this.SetEncryptedEmailSummary();
            this.SetLinkSummary();
        }

        private void SetGeneralSummary()
        {
            this.GeneralSummary.Clear();
            // Auto-convert on with a threshold of 0 means every attachment. A positive threshold
            // such as 25 fills the format with 25 and the MB abbreviation. Auto-convert off gives
            // the manual-only line. With auto-convert on and a negative threshold, none of the
            // three lines is added.
            if (this.settingsProvider.OutlookSettings.AutoConvert.Value && this.settingsProvider.OutlookSettings.ConvertAboveMBs.Value == 0)
            {
                this.GeneralSummary.Add(Localized.ConvertAllToShareFileSummary);
            }

            if (this.settingsProvider.OutlookSettings.AutoConvert.Value && this.settingsProvider.OutlookSettings.ConvertAboveMBs.Value > 0)
            {
                this.GeneralSummary.Add(
                    string.Format(
                        Localized.AutoConvertSummaryFormat,
                        Localized.AutoConvertAttachmentsOverSummary,
                        System.Convert.ToInt32(this.settingsProvider.OutlookSettings.ConvertAboveMBs.Value),
                        Localized.AbbrevMB));
            }

            if (!this.settingsProvider.OutlookSettings.AutoConvert.Value)
            {
                this.GeneralSummary.Add(Localized.OnlyConvertSummary);
            }

            // The icon line is always exactly one of the on or off texts.
            if (this.settingsProvider.OutlookSettings.AttachLinkToFiles.Value)
            {
                this.GeneralSummary.Add(Localized.ShowIconOnSummary);
            }

            if (!this.settingsProvider.OutlookSettings.AttachLinkToFiles.Value)
            {
                this.GeneralSummary.Add(Localized.ShowIconOffSummary);
            }

            // The stored link expiration is looked up among FileExpirationForever. A null result
            // adds no line, Never adds the no-expiry text, and any other option is formatted with
            // its display string. The request expiration below follows the same path with the last
            // argument set to true.
            var expiration = NamedEnum<Expiration>.GetExpirationValue(this.settingsProvider.OutlookSettings.LinkExpiration.Value.Value, NamedEnums.FileExpirationForever, false);
            if (expiration != null)
            {
                this.GeneralSummary.Add(expiration.Value == Expiration.Never ? Localized.FilesDoNotExpireSummary : string.Format(Localized.FilesAndLinksSummaryFormat, Localized.FilesAndLinksExpireSummary, expiration.DisplayString));
            }

            var requestExpiration = NamedEnum<Expiration>.GetExpirationValue(this.settingsProvider.OutlookSettings.RequestExpiration.Value.Value, NamedEnums.FileExpirationForever, true);
            if (requestExpiration != null)
            {
                this.GeneralSummary.Add(requestExpiration.Value == Expiration.Never ? Localized.RequestDoNotExpireSummary : string.Format(Localized.FilesAndLinksSummaryFormat, Localized.RequestExpireSummary, requestExpiration.DisplayString));
            }

            RaisePropertyChanged("GeneralSummary");
        }

        private void SetAttachSummary()
        {
            this.AttachSummary.Clear();
            // Each listed access level maps to one "Access: ..." line built from localized parts,
            // and any other level adds no access line. A notification line is always added
            // afterwards.
            if (this.settingsProvider.OutlookSettings.InfoForDownload.Value == ShareAccessLevel.NameAndEmail)
            {
                this.AttachSummary.Add(Localized.Access + ": " + Localized.EnterNameAndEmail);
            }
            else if (this.settingsProvider.OutlookSettings.InfoForDownload.Value == ShareAccessLevel.LoginRequired)
            {
                this.AttachSummary.Add(Localized.Access + ": " + Localized.SignIn);
            } else if (this.settingsProvider.OutlookSettings.InfoForDownload.Value == ShareAccessLevel.Anonymous)
            {
                this.AttachSummary.Add(Localized.Access + ": " + Localized.AllowAnonymous);
            } else if (this.settingsProvider.OutlookSettings.InfoForDownload.Value == ShareAccessLevel.LoginRequiredEmployeesOnly)
            {
                this.AttachSummary.Add(Localized.Access + ": " + Localized.SignInEmployeesOnly);
            } else if(this.settingsProvider.OutlookSettings.InfoForDownload.Value == ShareAccessLevel.LoginRequiredClientsAndEmployees)
            {
                this.AttachSummary.Add(Localized.Access + ": " + Localized.SignInEmployeesAndClients);
            }
                

            if (this.settingsProvider.OutlookSettings.NotifyOnDownload.Value)
            {
                this.AttachSummary.Add(Localized.NotificationsOnSummary);
            }
            else
            {
                this.AttachSummary.Add(Localized.NotificationsOffSummary);
            }
        }

        private void SetRequestSummary()
        {
            this.RequestSummary.Clear();
            // Uses the same mapping as the attach summary but for uploads, followed by a
            // notification line and a line naming the upload target folder.
            if (this.settingsProvider.OutlookSettings.InfoForUpload.Value == ShareAccessLevel.NameAndEmail)
            {
                this.RequestSummary.Add(Localized.Access + ": " + Localized.EnterNameAndEmail);
            }
            else if(this.settingsProvider.OutlookSettings.InfoForUpload.Value == ShareAccessLevel.LoginRequired)
            {
                this.RequestSummary.Add(Localized.Access + ": " + Localized.SignIn);
            } else if (this.settingsProvider.OutlookSettings.InfoForUpload.Value == ShareAccessLevel.Anonymous)
            {
                this.RequestSummary.Add(Localized.Access + ": " + Localized.AllowAnonymous);
            } 
            else if (this.settingsProvider.OutlookSettings.InfoForUpload.Value == ShareAccessLevel.LoginRequiredEmployeesOnly)
            {
                this.RequestSummary.Add(Localized.Access + ": " + Localized.SignInEmployeesOnly);
            } else if(this.settingsProvider.OutlookSettings.InfoForUpload.Value == ShareAccessLevel.LoginRequiredClientsAndEmployees)
            {

                this.RequestSummary.Add(Localized.Access + ": " + Localized.SignInEmployeesAndClients);
            }
                

            if (this.settingsProvider.OutlookSettings.NotifyOnUpload.Value)
            {
                this.RequestSummary.Add(Localized.NotificationsOnSummary);
            }
            else
            {
                this.RequestSummary.Add(Localized.NotificationsOffSummary);
            }

            this.RequestSummary.Add(string.Format(Localized.UploadFileToSummaryFormat, Localized.UploadFileToSummary, GetLocalizedFolderNameForUploads()));
        }

        private string GetLocalizedFolderNameForUploads()
        {
            // A null id means no folder has been chosen, so a prompt text is shown. The id "box"
            // shows the localized file box label, and any other id shows the stored folder name.
            if (this.settingsProvider.ShareFileSettings.RequestTargetFolderId == null)
            {
                return Localized.ClickHereToSelect;
            }

            return this.settingsProvider.ShareFileSettings.RequestTargetFolderId == "box" 
                ? Localized.FileBox
                : this.settingsProvider.ShareFileSettings.RequestTargetFolderName;
        }

        private void SetEncryptedEmailSummary()
        {
            this.EncryptSummary.Clear();
            // Only two access levels are recognized here; any other value adds no access line.
            if (this.settingsProvider.OutlookSettings.InfoForEncryptedEmail.Value == ShareAccessLevel.NameAndEmail)
            {
                this.EncryptSummary.Add(Localized.Access + ": " + Localized.EnterNameAndEmail);
            }
            else if (this.settingsProvider.OutlookSettings.InfoForEncryptedEmail.Value == ShareAccessLevel.LoginRequired)
            {
                this.EncryptSummary.Add(Localized.Access + ": " + Localized.SignIn);
            }

            if (this.settingsProvider.OutlookSettings.NotifyOnEncryptedEmailRead.Value)
            {
                this.EncryptSummary.Add(Localized.NotificationsOnSummary);
            }
            else
            {
                this.EncryptSummary.Add(Localized.NotificationsOffSummary);
            }

            // Unlike the general summary, the option here is found by matching Value directly with
            // FirstOrDefault, and no match adds no expiration line. The non-Never case uses the
            // FilesAndLinksExpireSummaryFormat resource.
            var expirationOption = NamedEnums.FileExpirationForever.FirstOrDefault(i => i.Value.Equals(this.settingsProvider.OutlookSettings.LinkExpirationEE.Value.Value));
            if (expirationOption != null)
            {
                if (expirationOption.Value == Expiration.Never)
                {
                    this.EncryptSummary.Add(Localized.FilesDoNotExpireSummary);
                }
                else
                {
                    this.EncryptSummary.Add(string.Format(Localized.FilesAndLinksExpireSummaryFormat, Localized.FilesAndLinksExpireSummary, expirationOption.DisplayString));
                }
            }
        }

        private void SetLinkSummary()
        {
            this.LinkSummary.Clear();
            this.LinkSummary.Add(this.settingsProvider.OutlookSettings.UseBanner.Value
                ? Localized.AppearanceBannerSummary
                : Localized.AppearanceLinkSummary);

            // The attach-text line appears only for text links. Text equal to
            // Localized.DefaultSendText in the resource culture currently in use shows the default
            // summary; otherwise the custom text is appended, so "Get #files#" gives the custom
            // label followed by that text.
            if (!this.settingsProvider.OutlookSettings.UseBanner.Value)
            {
                this.LinkSummary.Add(this.settingsProvider.OutlookSettings.SendMask.Value == Localized.DefaultSendText
                    ? Localized.LinkTextAttachDefaultSummary
                    : $"{Localized.LinkTextAttachSummary} {this.settingsProvider.OutlookSettings.SendMask.Value}");
            }
            // The request-text line is always added and is compared the same way against
            // DefaultRequestText.
            this.LinkSummary.Add(
                this.settingsProvider.OutlookSettings.RequestMask.Value == Localized.DefaultRequestText
                    ? Localized.LinkTextRequestDefaultSummary
                    : $"{Localized.LinkTextRequestSummary} {this.settingsProvider.OutlookSettings.RequestMask.Value}");

            // The language line looks up the stored banner culture, or the current resource
            // culture when none is stored, in AvailableCultures. If that lookup throws, for
            // example for a key not in the dictionary, it falls back to the current resource
            // culture.
            try
            {
                this.LinkSummary.Add($"{Localized.LanguageSummary} {this.cultureService.AvailableCultures[this.settingsProvider.PluginSettings.BannerResourceCulture ?? this.cultureService.CurrentResourceCulture]}");
            }
            catch (System.Exception) {
                this.LinkSummary.Add($"{Localized.LanguageSummary} {this.cultureService.AvailableCultures[this.cultureService.CurrentResourceCulture]}");
            }
        }

        private void CloseDialog()
        {
            // Sends the close message with this instance as its token. Children close with the
            // same message type, but the handler registered here only receives messages tagged
            // with the child's view model.
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }
    }
}
