/*
 * Backs the help page of the options dialog. Each button binds to a RelayCommand built in the
 * constructor, and most commands open a web page or a modal dialog and log an analytics event. The
 * two logging flags come from the log level current when the object is created. The save command
 * maps NormalLogging to DEBUG and anything else to VERBOSE before closing. Closing works through
 * Messenger: save and cancel send DialogCloseMessage, while feedback sends
 * CloseOptionsDialogMessage and then builds a mail item in a delayed action on the Outlook
 * application.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.Localization;
using Mitero.Services;
using Mitero.Services.Analytics;
using Mitero.Wpf.Messages;
using Microsoft.Office.Interop.Outlook;
using System.Threading;
using Mitero.Helpers;

namespace Mitero.Wpf.ViewModels.OptionsDialog
{
    public class HelpOptionsViewModel : ViewModelBase
    {
        private readonly string LogPrefix = "[HelpOptionsViewModel]";
        #region Properties
        /// <summary>
        /// The title is built once, from the localized plugin name and Globals.Version.
        /// </summary>
        public string HelpDialogTitle { get; } = Localized.PluginName + " v" + Globals.Version;
        public RelayCommand CustomerSupportCommand { get; set; }
        public RelayCommand HelpLinkCommand { get; set; }
        public RelayCommand PrivacyPolicyCommand { get; set; }
        public RelayCommand TermsOfUseCommand { get; set; }
        
        public RelayCommand SaveCommand { get; set; }
        public RelayCommand CancelCommand { get; set; }
        public RelayCommand GetLatestUpdateCommand { get; set; }
        public RelayCommand ViewReleaseNotesCommand { get; set; }
        public RelayCommand SendLogsCommand { get; set; }
        public RelayCommand SendFeedbackCommand { get; set; }
        public RelayCommand DownloadLatestVersionCommand { get; set; }
        public RelayCommand ThirdPartyNoticesCommand { get; set; }
        
        /// <summary>
        /// These initializers run once, before the constructor body, and both flags are false if
        /// the current level is neither DEBUG nor VERBOSE. They are plain auto-properties that
        /// raise no PropertyChanged, so values set in code are not pushed to the view.
        /// </summary>
        public bool NormalLogging { get; set; } = LoggingHelper.GetCurrentLogLevel() == ShareFile.Api.Client.Logging.LogLevel.DEBUG;

        public bool AdvancedLogging { get; set; } = LoggingHelper.GetCurrentLogLevel() == ShareFile.Api.Client.Logging.LogLevel.VERBOSE;

        /// <summary>
        /// Read from the update service on each get, and nothing here raises a change notification
        /// for it.
        /// </summary>
        public bool UpdateLinkVisible { get { return _updateService.UpdateAllowed; } }

        #endregion

        #region Construct

        /// <summary>
        /// initialize the view model
        /// </summary>
        public HelpOptionsViewModel(
            Application outlookApp,
            IDelayedActionService delayedActionService,
            IAnalyticsService analyticsService,
            IUpdateService updateService,
            IRegistryService registryService,
            ISettingsProvider settingsProvider,
            IVersionService versionService,
            ILoggingService loggingService)
        {
            _outlookApp = outlookApp;
            _delayedActionService = delayedActionService;
            _analyticsService = analyticsService;
            _updateService = updateService;
            _registryService = registryService;
            _settingsProvider = settingsProvider;
            _versionService = versionService;
            _loggingService = loggingService;

            // Every command is created without a CanExecute predicate, so all of them stay
            // enabled.
            CustomerSupportCommand = new RelayCommand(ExecuteCustomerSupportCommand);
            HelpLinkCommand = new RelayCommand(ExecuteHelpLinkCommand);
            PrivacyPolicyCommand = new RelayCommand(ExecutePrivacyPolicyCommand);
            TermsOfUseCommand = new RelayCommand(ExecuteTermsOfUseCommand);
            SaveCommand = new RelayCommand(ExecuteSaveCommand);
            CancelCommand = new RelayCommand(ExecuteCancelCommand);
            GetLatestUpdateCommand = new RelayCommand(ExecuteGetLatestUpdateCommand);
            ViewReleaseNotesCommand = new RelayCommand(ExecuteViewReleaseNotesCommand);
            SendLogsCommand = new RelayCommand(ExecuteSendLogsCommand);
            SendFeedbackCommand = new RelayCommand(ExecuteSendFeedbackCommand);
            DownloadLatestVersionCommand = new RelayCommand(ExecuteDownloadLatestVersionCommand);
            ThirdPartyNoticesCommand = new RelayCommand(ExecuteThirdPartyNoticesCommand);
        }

        private void ExecuteViewReleaseNotesCommand()
        {
            // Opens the address with the system's default handler. The help and download commands
            // open the same address.
            System.Diagnostics.Process.Start("https://docs.vendor.example/outlook-addin");
            _analyticsService.LogEvent(_analyticsService.Events.Help.ViewReleaseNotes);
        }

        private void ExecuteGetLatestUpdateCommand()
        {
            //send the message
            Messenger.Current.Send(new CheckForUpdatesMessage(), this);
            // No update check runs here. It is left to whichever recipient handles the message,
            // which receives this view model as sender.
            _analyticsService.LogEvent(_analyticsService.Events.Help.GetLatestUpdate);
        }

        private void ExecuteDownloadLatestVersionCommand()
        {
            System.Diagnostics.Process.Start("https://docs.vendor.example/outlook-addin");
        }

        private void ExecuteSendLogsCommand()
        {
            // ShowDialog is modal, so this command returns only after the logs dialog closes.
            var view = new Dialogs.SubmitLogs.SubmitLogsHost();
            view.ShowDialog();
        }

        private void ExecuteSendFeedbackCommand()
        {
            // The options dialog is asked to close first, and the mail is built afterwards by the
            // queued action.
            Messenger.Current.Send(new CloseOptionsDialogMessage());

            // The COM references are declared before the try and start as null, so the finally
            // block can release whatever was obtained even if a later step throws.
            _delayedActionService.ExecuteAsync(() =>
            {
                MailItem mailItem = null;
                Attachments attachments = null;
                Attachment attachment = null;

                try
                {
                    //create the main mail item
                    mailItem = _outlookApp.CreateItem(OlItemType.olMailItem) as MailItem;
                    mailItem.To = "feedback@vendor.example";
                    // The subject gets a timestamp from DateTime.Now, formatted by the current
                    // culture's default.
                    mailItem.Subject = string.Format("{0} - {1}", Localized.FeedbackMessageSubject, DateTime.Now);
                    mailItem.BodyFormat = OlBodyFormat.olFormatPlain;
                    // Ten placeholders: the localized prompt, then one line each for the add-in,
                    // Windows, Outlook, CLR and .NET versions, the UI culture, the install
                    // context, and the account and user ids.
                    mailItem.Body =
                        string.Format(
                            "{0}   \r\n   \r\n   \r\nShareFile for Outlook Version: {1}   \r\nWindows Version: {2}   \r\nOutlook Version: {3}   \r\n.NET Framework CLR Version: {4}   \r\n.NET Framework: {5}   \r\nCurrent UI Culture: {6}   \r\nInstall Context: {7}   \r\nAccount: {8}   \r\nUser: {9}   \r\n   \r\n",
                            Localized.ProvideFeedbackHere,
                            Globals.Version,
                            _versionService.WindowsOsVersion,
                            _versionService.OutlookVersionString,
                            Environment.Version.ToString(),
                            _versionService.DotNetVersion,
                            Thread.CurrentThread.CurrentUICulture.Name,
                            _registryService.InstallContext,
                            _settingsProvider.ShareFileSettings.Account.Id,
                            _settingsProvider.ShareFileSettings.User.Id);

                    //get the attachment
                    attachments = mailItem.Attachments;
                    // Attaches the current log file. Any exception here, as anywhere in the try,
                    // skips Display and is handled by the catch.
                    attachment = attachments.Add(LoggingHelper.GetLogFilePath());

                    mailItem.Display();
                }
                catch (System.Exception e)
                {
                    // The exception is logged with the class prefix and not rethrown, so the user
                    // sees no mail and no error.
                    _loggingService.Error(e, $"{LogPrefix} Unable to create and display MailItem for sending feedback.");
                }
                finally
                {
                    // Runs whether creation succeeded or threw, and passes all three references,
                    // including any still null.
                    ComObjectHelper.Release(mailItem, attachments, attachment);
                }
            });

            // Logged outside the queued action, so the event is recorded whether or not the mail
            // was actually created.
            _analyticsService.LogEvent(_analyticsService.Events.Help.SendFeedback);
        }

        private void ExecuteTermsOfUseCommand()
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/legal#terms-of-use");

        }
        private void ExecutePrivacyPolicyCommand()
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/legal/privacy-policy");
        }

        /// <summary>
        /// launch support webpage
        /// </summary>
        private void ExecuteCustomerSupportCommand()
        {
            System.Diagnostics.Process.Start("https://www.vendor.example/support");

            _analyticsService.LogEvent(_analyticsService.Events.Help.GetSupport);
        }

        /// <summary>
        /// launch help webpage
        /// </summary>
        private void ExecuteHelpLinkCommand()
        {
            System.Diagnostics.Process.Start("https://docs.vendor.example/outlook-addin");

            _analyticsService.LogEvent(_analyticsService.Events.Help.Help);
        }

        /// <summary>
        /// close the dialog
        /// </summary>
        private void ExecuteCancelCommand()
        {
            // Cancel applies nothing. The logging flags reach LoggingHelper only through the save
            // command.
            CloseDialog();
        }

        /// <summary>
        /// save our current UI values to the plugin values
        /// </summary>
        private void ExecuteSaveCommand()
        {
            //set our logging level
            LoggingHelper.SetLoggingLevel(NormalLogging ? ShareFile.Api.Client.Logging.LogLevel.DEBUG : ShareFile.Api.Client.Logging.LogLevel.VERBOSE);
            //send the message that we saved things
            _analyticsService.LogEvent(_analyticsService.Events.Help.Save(!NormalLogging));

            //close the dialog
            CloseDialog();
        }

        private void ExecuteThirdPartyNoticesCommand()
        {
            // Shown modally, so control returns here only after the notices dialog closes.
            var view = new Dialogs.ThirdPartyNotices.ThirdPartyNoticesHost();
            view.ShowDialog();
        }

        /// <summary>
        /// send a message to close the dialog
        /// </summary>
        private void CloseDialog()
        {
            // The save and cancel commands both close through this method, which sends this view
            // model as the message sender.
            Messenger.Current.Send(new DialogCloseMessage(), this);
        }

        /// <summary>
        /// Every field is assigned only in the constructor, and the commands read them later when
        /// they run.
        /// </summary>
        private readonly Application _outlookApp;
        private readonly IDelayedActionService _delayedActionService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IUpdateService _updateService;
        private readonly IRegistryService _registryService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IVersionService _versionService;
        private readonly ILoggingService _loggingService;
        #endregion
    }
}
