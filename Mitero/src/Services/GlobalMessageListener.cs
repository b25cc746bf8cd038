/*
 * Reacts to app-wide messenger messages by showing error and session dialogs, opening the login
 * window and logging the user out. RegisterMessageListeners subscribes one handler per message
 * type with this instance as recipient, and UnregisterMessageListeners removes them all. Each
 * handler resolves the services it needs from the service locator when it runs and hands UI work
 * to the delayed action service, so dialogs are built inside the scheduled action rather than in
 * the sender's call. HandleErrorMessage maps the exception type to dialog text, icon, links and
 * title, and decides whether the exception also goes to remote reporting.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Mitero.Auth;
using Mitero.Auth.WebPop;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Messages;
using Mitero.Services.Reporting;
using Mitero.Utility;
using Mitero.Wpf.Dialogs.Login;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.ViewModels.Login;
using Mitero.Wpf.ViewModels.MessageBox;
using Newtonsoft.Json;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;
using System;
using System.IO;
using System.Net.Http;

namespace Mitero.Services
{
    public class GlobalMessageListener : IMessageListener
    {
        private const string LogPrefix = "[GlobalMessageListener]";

        /// <summary>
        /// Used to resolve services each time a message arrives rather than at construction; the
        /// logging service is the one exception.
        /// </summary>
        private readonly SimpleIoc serviceLocator;
        private readonly IMessenger messenger;
        private readonly ILoggingService loggingService;

        /// <summary>
        /// Set while a session-expired dialog is queued or open, so repeated expiry messages don't
        /// stack dialogs.
        /// </summary>
        private bool tokenRevokedDialogBeingShown = false;

        public GlobalMessageListener(SimpleIoc serviceLocator, IMessenger messenger)
        {
            this.serviceLocator = serviceLocator;
            this.messenger = messenger;

            // Resolved once here, so ILoggingService must already be registered in the locator
            // when this listener is constructed.
            loggingService = serviceLocator.GetInstance<ILoggingService>();
        }

        public void RegisterMessageListeners()
        {
            loggingService.Info($"{LogPrefix} Registering message listeners.");

            messenger.Register<DisplayErrorNotificationMessage>(this, HandleDisplayErrorNotificationMessage);

            messenger.Register<ErrorMessage>(this, HandleErrorMessage);

            messenger.Register<StartWebPopMessage>(this, HandleStartWebPopMessage);

            messenger.Register<LogoutUserMessage>(this, HandleLogoutUserMessage);

            messenger.Register<DisplayTokenExpiredDialogMessage>(this, HandleDisplayTokenExpiredDialogMessage);
        }

        public void UnregisterMessageListeners()
        {
            // Drops every registration that used this instance as recipient, which covers all five
            // handlers registered above.
            messenger.Unregister(this);
        }

        private void HandleDisplayErrorNotificationMessage(DisplayErrorNotificationMessage message)
        {
            // The support text is logged and the API client's log level is raised to debug before
            // any UI work, so both happen even though the dialog is only scheduled.
            loggingService.Error($"Support message for the error: {message.SupportMessage}");
            LoggingHelper.SetLoggingLevel(ShareFile.Api.Client.Logging.LogLevel.DebugLevel);

            // The user message becomes the header and the support message the body, with a
            // knowledge base link and a contact link.
            var viewModel = new MessageBoxViewModel
            {
                MessageHeaderText = message.UserMessage,
                MessageText = message.SupportMessage,
                MessageIcon = MessageBoxIconType.WarningRed,
                LinkText = Localized.FindSolutionInKnowledgeBase,
                LinkUrl = Localized.URL_KnowledgeBase,
                SecondaryLinkText = Localized.ContactSupport,
                SecondaryLinkUrl = "https://www.sharefile.com/support",
            };

            var delayedActionService = serviceLocator.GetInstance<IDelayedActionService>();
            // The box is created and shown inside the scheduled action, owned by the window taken
            // from the message.
            delayedActionService.ExecuteAsync(() =>
            {
                var messageBox = new MessageBoxHost(viewModel)
                {
                    Text = Localized.ErrorTitle
                };
                messageBox.ShowDialog(new OutlookWin32Window(message.Window));
            });
        }

        private void HandleErrorMessage(ErrorMessage message)
        {
            // Debug logging is raised even when the message turns out to be unusable below.
            LoggingHelper.SetLoggingLevel(ShareFile.Api.Client.Logging.LogLevel.DebugLevel);

            // Covers both a null message and a message without an exception; nothing is shown in
            // either case.
            if (message?.Exception == null)
            {
                loggingService.Error($"{LogPrefix} Unable to handle ErrorMessage with null exception.");
                return;
            }

            var delayedActionService = serviceLocator.GetInstance<IDelayedActionService>();
            var windowManager = serviceLocator.GetInstance<IWindowManager>();

            // The exception is logged with the caller's text only when that text is non-blank;
            // several cases below log it again with their own text.
            if (!string.IsNullOrWhiteSpace(message.LogMessage))
            {
                loggingService.Error(message.Exception, message.LogMessage);
            }

            // These are the defaults for any case that doesn't override them: a generic send-error
            // header, the exception's own message, an orange icon and both help links.
            var vm = new MessageBoxViewModel
            {
                MessageHeaderText = Localized.SendError,
                MessageText = message.Exception.Message,
                MessageIcon = MessageBoxIconType.WarningOrange,
                LinkText = Localized.FindSolutionInKnowledgeBase,
                LinkUrl = Localized.URL_KnowledgeBase,
                SecondaryLinkText = Localized.ContactSupport,
                SecondaryLinkUrl = "https://www.sharefile.com/support",
            };
            // Only the cases that set this forward the exception to remote reporting; for example,
            // an HttpRequestException or a canceled send is shown but not reported.
            var sendToReporting = false;
            var title = Localized.ErrorTitle;

            // Cases are tried top to bottom and the first type match wins, so a more specific
            // exception type must sit above any base type it derives from.
            switch (message.Exception)
            {
                case InvalidCastException invalidCastException:
                    // Only casts whose message carries one of these type library markers get the
                    // installation message and reporting. Any other InvalidCastException keeps the
                    // defaults and is not reported.
                    if (invalidCastException.Message.Contains("TYPE_E_CANTLOADLIBRARY")
                        || invalidCastException.Message.Contains("TYPE_E_LIBNOTREGISTERED"))
                    {
                        vm.MessageText = Localized.OfficeInstallationError;
                        vm.MessageIcon = MessageBoxIconType.WarningRed;
                        vm.LinkText = Localized.URL_OfficeInstallation;
                        vm.LinkUrl = Localized.URL_OfficeInstallation;
                        sendToReporting = true;
                    }

                    break;
                case ODataException odataEx:
                    // The server message is followed by a note that the mail went to drafts, and a
                    // scan failure appends two more paragraphs.
                    vm.MessageText = $"{odataEx.Message}{Environment.NewLine}{Environment.NewLine}{Localized.MessageNotSentMovedToDrafts}";

                    if (odataEx.ExceptionReason == ExceptionReason.ScanFailure)
                    {
                        vm.MessageText = $"{vm.MessageText}{Environment.NewLine}{Environment.NewLine}{Localized.ShareFailDueToScanErrorMsg}{Environment.NewLine}{Environment.NewLine}{Localized.ContactAdminsMsg}";
                    }

                    sendToReporting = true;

                    // For these three reasons the primary link is replaced by a fixed
                    // documentation page, used as both the link text and its target.
                    if (odataEx.ExceptionReason == ExceptionReason.BandwidthLimited
                        || odataEx.ExceptionReason == ExceptionReason.RecipientRestricted
                        || odataEx.ExceptionReason == ExceptionReason.Restricted)
                    {
                        vm.LinkText = "https://docs.sharefile.com/en-us/sharefile/sharefile-vdr/view-only-access.html";
                        vm.LinkUrl = vm.LinkText;
                    }
                    else if (odataEx.ExceptionReason == ExceptionReason.RequiresFolderPermission
                             || odataEx.ExceptionReason == ExceptionReason.TargetRestricted)
                    {
                        // Permission-related failures get a plain error modal instead of the
                        // message box and return here. Neither the box below nor remote reporting
                        // runs, even though reporting was flagged above.
                        delayedActionService.ExecuteAsync(() =>
                        {
                            windowManager.ShowErrorModal(odataEx.Message, null, new OutlookWin32Window(message.WindowType));
                        }).Forget();

                        return;
                    }

                    break;
                // Matches only when the inner exception is a JSON reader error; an UploadException
                // with any other inner exception is tried against the later cases.
                case UploadException uploadException when uploadException.InnerException is JsonReaderException:
                    loggingService.Error(message.Exception, $"{LogPrefix} Encountered JSON reader exception, classifying as bandwidth limit exceeded. Displaying user-facing error.");

                    vm.MessageText = Localized.BandwidthLimitWarning;
                    vm.MessageIcon = MessageBoxIconType.WarningRed;
                    vm.LinkText = Localized.URL_BandwidthLimit;
                    vm.LinkUrl = Localized.URL_BandwidthLimit;
                    sendToReporting = true;
                    break;
                case FileNotFoundException _:
                    loggingService.Error(message.Exception, $"{LogPrefix} Unable to find one or more of the files for upload. Displaying user-facing error.");

                    vm.MessageText = $"{Localized.UploadFileNotFound}{Environment.NewLine}{Environment.NewLine}{Localized.MessageNotSentMovedToDrafts}";
                    vm.MessageIcon = MessageBoxIconType.WarningRed;
                    vm.LinkText = Localized.URL_BandwidthLimit;
                    vm.LinkUrl = Localized.URL_BandwidthLimit;
                    break;
                // A cancel is logged at info level and shown without any help links.
                case CancelSendException _:
                    loggingService.Info($"{LogPrefix} Send canceled. Displaying user-facing error.");

                    vm.MessageText = $"{Localized.SendingCanceled}{Environment.NewLine}{Environment.NewLine}{Localized.MessageNotSentMovedToDrafts}";
                    vm.LinkText = null;
                    vm.LinkUrl = null;
                    vm.SecondaryLinkText = null;
                    vm.SecondaryLinkUrl = null;
                    break;
                // Keeps the default text and icon but is reported.
                case FailedUploadException _:
                    loggingService.Error(message.Exception, $"{LogPrefix} Error in upload processing. Displaying user-facing error.");
                    sendToReporting = true;
                    break;
                case RecipientMailingListException recipientMailingListException:
                    vm.MessageText = recipientMailingListException.Message;
                    vm.MessageIcon = MessageBoxIconType.WarningRed;
                    title = Localized.RecipientMailingListErrorTitle;
                    break;
                // Unresolved addresses override both the header and the window title.
                case EmailMappingException emailMappingException:
                    vm.MessageHeaderText = Localized.RecipientUnresolvedAddressErrorTitle;
                    vm.MessageText = emailMappingException.Message;
                    vm.MessageIcon = MessageBoxIconType.WarningRed;
                    title = Localized.RecipientUnresolvedAddressErrorTitle;
                    break;
                // Session expiry clears both links and is not reported.
                case TokenRevokedOrExpiredException _:
                    title = Localized.ShareFile;
                    vm.MessageHeaderText = Localized.AuthenticationError;
                    vm.MessageText = Localized.YourSessionHasExpired;
                    vm.LinkText = null;
                    vm.LinkUrl = null;
                    vm.SecondaryLinkText = null;
                    vm.SecondaryLinkUrl = null;
                    break;
                case HttpRequestException _:
                    vm.MessageHeaderText = Localized.NetworkNotDetected;
                    vm.MessageText = Localized.ConnectionError;
                    vm.MessageIcon = MessageBoxIconType.WarningRed;
                    break;
                // Any unlisted exception keeps the defaults and is reported.
                default:
                    loggingService.Error(message.Exception, $"{LogPrefix} Error in upload processing. Displaying user-facing error.");
                    sendToReporting = true;
                    break;
            }

            if (sendToReporting)
            {
                // report the issue to the reporting service
                serviceLocator.GetInstance<IRemoteReportingService>().Send(message.Exception, false);
            }

            // The title may have been changed by the switch, and the owner window comes from the
            // message's window type.
            delayedActionService.ExecuteAsync(() =>
            {
                var messageBox = new MessageBoxHost(vm)
                {
                    Text = title
                };
                messageBox.ShowDialog(new OutlookWin32Window(message.WindowType));
            });
        }

        private void HandleStartWebPopMessage(StartWebPopMessage message)
        {
            // Opens the login window non-modally through the delayed action service, and each
            // message opens a new window.
            serviceLocator.GetInstance<IDelayedActionService>().ExecuteAsync(() => { new LoginHost().Show(); });
        }

        private void HandleLogoutUserMessage(LogoutUserMessage message)
        {
            // Passes on whether the user asked for the logout.
            serviceLocator.GetInstance<ILoginService>().LogOut(message.UserInitiated);
        }

        private void HandleDisplayTokenExpiredDialogMessage(DisplayTokenExpiredDialogMessage message)
        {
            // A second expiry message that arrives while the flag is set is ignored.
            if (!tokenRevokedDialogBeingShown)
            {
                // The flag is set before scheduling, so messages that arrive before the action
                // runs are also dropped.
                tokenRevokedDialogBeingShown = true;
                serviceLocator.GetInstance<IDelayedActionService>()
                    .ExecuteAsync(() =>
                    {
                        var messageBox = new MessageBoxViewModel()
                        {
                            MessageHeaderText = Localized.AuthenticationError,
                            MessageText = Localized.YourSessionHasExpired,
                            MessageIcon = MessageBoxIconType.WarningOrange,
                        };
                        new MessageBoxHost(messageBox)
                            .ShowDialog(new OutlookWin32Window(message.OutlookWindowType));
                        // The flag is cleared only after the modal ShowDialog returns, which lets
                        // the next expiry message show a new dialog.
                        tokenRevokedDialogBeingShown = false;
                    })
                    .Forget();
            }
        }
    }
}
