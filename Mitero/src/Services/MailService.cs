/*
 * Intercepts Outlook sends of items that carry share info or the encrypted flag and drives them
 * through upload and a final resend. PrepareItemForSend runs synchronously inside the send. It
 * checks the item, marks each share as Sending, inserts banners and saves the item. It then
 * schedules PrepareItemForUpload through the delayed action service, which moves the item to the
 * Outbox (or keeps it in Drafts) and enqueues a SendSpecification for upload.
 * ProcessSentMailItemAsync processes that specification, finds the item again by EntryID or by
 * temp IDs, and FinalizeSend rewrites and resends it with the add-in's item-send handler detached.
 * On failure the item goes back to Drafts with its Sending flags cleared, and the COM objects
 * taken from Outlook are released in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AddinExpress.MSO;
using ShareFile.Api.Client.Extensions;
using ShareFile.Api.Client.Models;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Mitero.EncryptedEmail;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.FeatureFlag.Parameters;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Mail;
using Mitero.Messages;
using Mitero.Models;
using Mitero.ShareInfo;
using Mitero.Services.Analytics;
using Mitero.Services.Banner;
using Mitero.Services.Connection;
using Mitero.Utility;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.ViewModels.MessageBox;
using Microsoft.Office.Interop.Outlook;
using MessageBox = Mitero.Wpf.Dialogs.MessageBox.MessageBoxHost;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Folder = Microsoft.Office.Interop.Outlook.Folder;
using Account = Microsoft.Office.Interop.Outlook.Account;
using Exception = System.Exception;

namespace Mitero.Services
{
    /// <summary>
    /// Every field except the warning box is an injected service set once in the constructor, so
    /// the only mutable state shared between sends is uploadsInProgressWarning.
    /// </summary>
    public class MailService : IMailService
    {
        private const string LogPrefix = "[MailService]";
        private readonly Application outlookApp;
        private readonly ILoggingService loggingService;
        private readonly IAnalyticsService analyticsService;
        private readonly IAttachmentService attachmentService;
        private readonly ISendShareService sendShareService;
        private readonly IRequestShareService requestShareService;
        private readonly IEncryptedEmailService encryptedEmailService;
        private readonly IWorkflowService workflowService;
        private readonly IUploadService uploadService;
        private readonly ISettingsProvider settingsProvider;
        private readonly IDelayedActionService delayedActionService;
        private readonly IBannerService bannerService;
        private readonly IReadOnlyFlagRegistry<string> flagRegistry;
        /// <summary>
        /// One non-modal warning box shared by all items: it is reused and focused while still
        /// open, recreated once disposed, and closed and cleared by SendWithoutEvents.
        /// </summary>
        private MessageBox uploadsInProgressWarning;

        public MailService(Application outlookApp, ILoggingService loggingService, IAnalyticsService analyticsService,
            IAttachmentService attachmentService, ISendShareService sendShareService, IRequestShareService requestShareService, IEncryptedEmailService encryptedEmailService,
            IWorkflowService workflowService, IUploadService uploadService, ISettingsProvider settingsProvider,
            IDelayedActionService delayedActionService, IBannerService bannerService, IReadOnlyFlagRegistry<string> flagRegistry)
        {
            this.outlookApp = outlookApp;
            this.loggingService = loggingService;
            this.analyticsService = analyticsService;
            this.attachmentService = attachmentService;
            this.sendShareService = sendShareService;
            this.requestShareService = requestShareService;
            this.encryptedEmailService = encryptedEmailService;
            this.workflowService = workflowService;
            this.uploadService = uploadService;
            this.settingsProvider = settingsProvider;
            this.delayedActionService = delayedActionService;
            this.bannerService = bannerService;
            this.flagRegistry = flagRegistry;
        }

        /// <summary>
        /// Returns false only for a null item or for an item with no share info and no encrypted
        /// flag; every other path returns true, including dialogs that stop the send, caught errors
        /// and a scheduled upload.
        /// </summary>
        public bool PrepareItemForSend(MailItem mailItem)
        {
            if (mailItem == null)
            {
                loggingService.Info($"{LogPrefix} Skipping item send preparation, MailItem is null");
                return false;
            }

            loggingService.Info($"{LogPrefix} Preparing item for send.");

            // We currently don't have any cancelable operations as part of preparing for send,
            // so for now we just return true to avoid trying to mess with them.  Return false if
            // it isn't a message we should handle so it can fall through to other addins to maybe
            // handle it.
            object currentWindow = null;
            Explorer explorer = null;
            // Set only by the failure paths that come after shares may have been marked Sending;
            // the finally block then clears Sending on every share so the user can send again. The
            // early returns for an invalid link or uploads in progress leave it false.
            var errorThrow = false;
            try
            {
                // Runs before any other check; ClearUserProperties logs and swallows its own
                // errors, so a failure there does not stop the send preparation.
                ClearUserProperties(mailItem);
                // explorer is the same COM object cast to Explorer, so only currentWindow is
                // released in the finally block.
                currentWindow = outlookApp.ActiveWindow();
                explorer = currentWindow as Explorer;
                // An invalid temporary link shows a modal warning over the current window and
                // returns true before any share is marked Sending or any upload is scheduled.
                if (mailItem.ContainsInvalidTempLink())
                {
                    var viewModel = new MessageBoxViewModel
                    {
                        MessageHeaderText = Localized.InvalidLinkWarningTitle,
                        MessageText = Localized.InvalidLinkWarningMessage,
                        MessageIcon = MessageBoxIconType.WarningOrange,
                        LinkText = Localized.InvalidLinkWarningLinkText,
                        LinkUrl = "https://docs.example/en-us/outlook-app"
                    };
                    var messageBox = new MessageBox(viewModel) { Text = Localized.InvalidLinkWarningTitle };
                    messageBox.ShowDialog(new OutlookWin32Window(currentWindow));
                    return true;
                }

                var sendShareInfo = mailItem.GetSendShareInfo();
                var isEncryptedEmail = mailItem.GetIsEncryptedProperty();
                // With an inline reply in the explorer, the item is opened in its own inspector
                // when it is encrypted, when its send-share temp ID appears in the body, or when
                // it has request-share or workflow info. The null check on TempID keeps Contains
                // from receiving null.
                if (explorer != null && explorer.HasActiveInlineResponse() && (isEncryptedEmail || (sendShareInfo?.TempID != null && mailItem.GetMailBody().Contains(sendShareInfo.TempID)) || mailItem.GetRequestShareInfoList().Any() || mailItem.GetWorkflowInfoList().Any()))
                {
                    loggingService.Info($"{LogPrefix} Inline response detected, displaying MailItem in inspector window.");
                    mailItem.Display();
                }

                // If the banner has been removed, clean the share info early
                foreach(var shareInfo in mailItem.GetShareInfoList())
                {
                    // This pass runs before the Sending check and the ownership check below, and
                    // both of those read the share list from the item again.
                    if(mailItem.HasBannerBeenRemoved(shareInfo.TempID))
                    {
                        shareInfo.Clean(mailItem);
                    }
                }
                try
                {
                    var shareInfoList = mailItem.GetShareInfoList();
                    foreach (var shareInfo in shareInfoList)
                    {
                        // A share already marked Sending means an earlier send of this item has
                        // not finished. The warning is shown or refocused, the inspector is closed
                        // and true is returned, with no new upload scheduled.
                        if (shareInfo.Sending)
                        {
                            if (uploadsInProgressWarning == null || uploadsInProgressWarning.IsDisposed)
                            {
                                var viewModel = new MessageBoxViewModel
                                {
                                    MessageHeaderText = Localized.UploadsInProgressWarningCaption,
                                    MessageText = Localized.UploadsInProgressWarningText,
                                    MessageIcon = MessageBoxIconType.WarningGray
                                };
                                uploadsInProgressWarning = new MessageBox(viewModel);
                                uploadsInProgressWarning.Show(new OutlookWin32Window(OutlookWindowType.Explorer));
                            }
                            else
                            {
                                uploadsInProgressWarning.Focus();
                            }
                            mailItem.CloseInspector();
                            return true;
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Errors here are logged and the send is treated as handled. errorThrow stays
                    // false, so no Sending flags are cleared.
                    loggingService.Error(exc, $"{LogPrefix} Error getting share info and closing inspectors");
                    return true;
                }

                // Do nothing if it isn't our message so we don't do extra work
                if (!mailItem.GetShareInfoList().Any() && !isEncryptedEmail)
                {
                    return false;
                }

                // Read again after the cleaning pass above, instead of reusing the value taken
                // before it.
                sendShareInfo = mailItem.GetSendShareInfo();
                if (sendShareInfo != null)
                {
                    // The view-only check runs only when the user is logged in online and
                    // connected; otherwise it is skipped with a log entry.
                    if (sendShareInfo.Options.ViewOnly)
                    {
                        var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
                        var connectionService = ServiceLocator.Current.GetInstance<IConnectionService>();
                        if (loginService.LoggedInOnline && connectionService.IsConnected())
                        {
                            try
                            {
                                // A result that is not allowed shows a modal with its error text
                                // and returns true before anything is marked Sending. An exception
                                // during the check is logged and the send goes on.
                                var validateVO = sendShareInfo.IsValidForViewOnly();
                                if (!validateVO.IsAllowed)
                                {
                                    var messageBox = new MessageBox(new MessageBoxViewModel
                                    {
                                        MessageText = validateVO.ErrorMessage,
                                        MessageIcon = MessageBoxIconType.WarningOrange,
                                        LinkText = Localized.ClickHereForMoreInformation,
                                        LinkUrl = "https://docs.example/en-us/view-only-access.html"
                                    });
                                    messageBox.ShowDialog(new OutlookWin32Window(OutlookWindowType.Inspector));
                                    return true;
                                }
                            }
                            catch (Exception exc)
                            {
                                loggingService.Error(exc, $"{LogPrefix} Error while checking view only compatibility");
                            }
                        }
                        else
                        {
                            loggingService.Info($"{LogPrefix} Sending view-only share: Skipping compatibility check - not authenticated or offline");
                        }
                    }
                }

                // Login is needed when the item is encrypted or any share requires login; only
                // then are recipient emails resolved below.
                var loginRequired = isEncryptedEmail;
                foreach (var shareInfo in mailItem.GetShareInfoList())
                {
                    // These saved Sending flags are what the finally block,
                    // MoveMessageBackToDraftsAndDisplay and TryResumeInterruptedSend later read or
                    // reset.
                    shareInfo.Sending = true;
                    shareInfo.Save(mailItem);
                    if (shareInfo.Options.RequireLogin)
                    {
                        loginRequired = true;
                    }
                }

                // Banners are only inserted into HTML messages, and not for request shares.
                if (mailItem.BodyFormat == OlBodyFormat.olFormatHTML && (bool)settingsProvider.OutlookSettings.UseBanner.Value)
                {
                    // Request shares are filtered out here, so only the other share types get a
                    // banner, and only in HTML mail with the banner setting on.
                    foreach (var shareInfo in mailItem.GetShareInfoList().Where(i => !(i is RequestShareInfo)))
                    {
                        bannerService.InsertBanner(mailItem, shareInfo, OutlookWindowType.Explorer);
                    }
                }
                // Saves the Sending flags and banners before recipients are resolved and before
                // the upload is scheduled.
                mailItem.Save();

                // It should be safe to get the recipients here, before the server upload calls.
                RecipientsByType recipientsByType = null;
                if (loginRequired)
                {
                    try
                    {
                        // A distribution list or an email-mapping failure posts an error, sets
                        // errorThrow so the Sending flags are reset, and returns true without
                        // scheduling an upload.
                        recipientsByType = mailItem.GetRecipientEmails();
                    }
                    catch (RecipientMailingListException recipientExc)
                    {
                        Messenger.Current.Send(new ErrorMessage
                        {
                            LogMessage = $"{LogPrefix} Recipient list contains a distribution list.",
                            Exception = recipientExc,
                            WindowType = OutlookWindowType.Explorer
                        });
                        errorThrow = true;
                        return true;
                    }
                    catch (EmailMappingException emailExc)
                    {
                        Messenger.Current.Send(new ErrorMessage
                        {
                            LogMessage = $"{LogPrefix} Email mapping error.",
                            Exception = emailExc,
                            WindowType = OutlookWindowType.Explorer
                        });
                        errorThrow = true;
                        return true;
                    }
                }

                // The item is first recorded in Drafts; a null EntryID becomes empty, which later
                // makes FindMailItemAndExecute search by temp IDs. Without login, an empty
                // RecipientsByType is passed, and the sending user is the current settings user
                // Id.
                var sendSpec = new SendSpecification(mailItem.EntryID ?? string.Empty,
                    OlDefaultFolders.olFolderDrafts, mailItem.GetShareInfoList().ToList(),
                    isEncryptedEmail, mailItem.Subject ?? string.Empty,
                    recipientsByType ?? new RecipientsByType(),
                    settingsProvider.ShareFileSettings.User.Id);
                // The returned task is not awaited, so this method returns true without waiting
                // for PrepareItemForUpload to run.
                delayedActionService.ExecuteAsync(() => PrepareItemForUpload(sendSpec));
                return true;
            }
            catch (Exception e)
            {
                // Any other failure clears the Sending flags through the finally block and is
                // reported against the inspector window.
                errorThrow = true;
                Messenger.Current.Send(new ErrorMessage
                {
                    LogMessage = $"{LogPrefix} Error preparing item for send.",
                    Exception = e,
                    WindowType = OutlookWindowType.Inspector
                });
                return true;
            }
            finally
            {
                #region Cleanup in errors

                // If there was an error, reset the sending state so that the message can be sent again.
                if (errorThrow)
                {
                    // Reads the share list from the item again and saves each reset flag back to
                    // it.
                    foreach (var shareInfo in mailItem.GetShareInfoList())
                    {
                        shareInfo.Sending = false;
                        shareInfo.Save(mailItem);
                    }
                }
                #endregion

                ComObjectHelper.Release(currentWindow);
            }
        }

        /// <summary>
        /// Runs additional operations asynchronously that are necessary prior to upload.
        /// </summary>
        private void PrepareItemForUpload(SendSpecification sendSpec)
        {
            if (sendSpec == null) throw new ArgumentNullException(nameof(sendSpec));

            loggingService.Info($"{LogPrefix} Preparing item for upload, EntryID={sendSpec.EntryID}");
            try
            {
                FindMailItemByEntryID(sendSpec.EntryID, m =>
                {
                    Explorer explorer = null;
                    Folder itemParentFolder = null;
                    try
                    {
#pragma warning disable CAS11701
                        explorer = outlookApp.ActiveExplorer();
#pragma warning restore
                        if (explorer != null)
                        {
                            // The inspector is closed only when an active explorer exists.
                            m.CloseInspector();
                        }

                        // Try to move the message to the Outbox to finalize the send.  If we can't move
                        // the message to the Outbox for some reason, just have Outlook send from the
                        // users drafts folder instead.
                        var movedEntryId = m.MoveToOutbox();
                        // MoveToOutbox gives the item's new EntryID, or null when the move did not
                        // happen.
                        if (movedEntryId != null)
                        {
                            sendSpec.EntryID = movedEntryId;
                            sendSpec.Folder = OlDefaultFolders.olFolderOutbox;
                        }
                        else
                        {
                            loggingService.Info($"{LogPrefix} Unable to move item to Outbox, using drafts folder for send spec.");

                            sendSpec.EntryID = m.EntryID;
                            sendSpec.Folder = OlDefaultFolders.olFolderDrafts;

                            itemParentFolder = m.Parent as Folder;
                            // An item that already sits in the Outbox is recorded as Outbox even
                            // though no move took place.
                            if (itemParentFolder != null && itemParentFolder.IsSameFolderAs(OlDefaultFolders.olFolderOutbox))
                            {
                                sendSpec.Folder = OlDefaultFolders.olFolderOutbox;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        loggingService.Error(exc, $"{LogPrefix} Error moving message to outbox");

                        sendSpec.EntryID = m.EntryID;
                        sendSpec.Folder = OlDefaultFolders.olFolderDrafts;
                    }
                    finally
                    {
                        // Only the explorer and folder are released here; the mail item is
                        // released by FindMailItemByEntryID after this callback returns.
                        ComObjectHelper.Release(explorer, itemParentFolder);
                    }
                });

                uploadService.EnqueueUpload(sendSpec);
            }
            catch (Exception exc)
            {
                Messenger.Current.Send(
                            new ErrorMessage
                            {
                                LogMessage = $"{LogPrefix} Error in pre-upload steps",
                                Exception = exc,
                                WindowType = OutlookWindowType.Inspector
                            });
            }
        }

        /// <summary>
        /// Processes a mail item after it has been sent.  The bulk of the work is done asynchronously
        /// before Outlook is able to start upload.  This method handles any post-work that needs
        /// to be done after the upload has started.
        /// </summary>
        /// <param name="sendSpec">The send specification used to start the sending process.</param>
        public async Task ProcessSentMailItemAsync(SendSpecification sendSpec)
        {
            try
            {
                await requestShareService.ProcessRequestSharesAsync(sendSpec);
                await workflowService.ProcessWorkflowsAsync(sendSpec);
                sendSpec = sendSpec.IsEncrypted
                    ? await encryptedEmailService.ProcessEncryptedEmailAsync(sendSpec)
                    : await sendShareService.ProcessSendShareAsync(sendSpec);

                // We need to update the banners last
                await delayedActionService.ExecuteAsync(() => FindMailItemAndExecute(sendSpec, item =>
                {
                    FinalizeSend(item, sendSpec);
                }));
            }
            catch (Exception exc)
            {
                loggingService.Error(exc, $"{LogPrefix} Send processing failed.");
                await delayedActionService.ExecuteAsync(() =>
                {
                    HandleFailedSend(sendSpec, exc);
                });
            }
        }

        ///  <summary>
        ///  An asynchronous method to do the work after we've had a chance to change the final mime of the message
        ///  to finalize the shares.  This will pretty much always be some number of seconds after the send
        ///  operation
        ///  </summary>
        private void FinalizeSend(MailItem item, SendSpecification sendSpec)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (sendSpec == null) throw new ArgumentNullException(nameof(sendSpec));
            if (sendSpec.ShareInfoList == null || !sendSpec.ShareInfoList.Any())
                throw new ArgumentException("List null or empty.", nameof(sendSpec.ShareInfoList));

            var isEncrypted = item.GetIsEncryptedProperty();
            var encryptedShareOptions = item.GetEncryptedShareOptions();
            // This save loop runs outside the try, so its exceptions reach the caller rather than
            // the error message below.
            foreach (var shareInfo in sendSpec.ShareInfoList)
            {
                // Need to persist these changes to the item
                shareInfo.Save(item);
            }

            try
            {
                loggingService.Info($"{LogPrefix} Finalizing Send for {item.EntryID}");
                foreach (var shareInfo in sendSpec.ShareInfoList)
                {
                    // This will update the subject line and add the full share url
                    item.FinalizeShareID(shareInfo);
                }

                // The extra attachment step runs only when the attach-link setting is on and the
                // item is not encrypted, and it goes through the named feature flag with the
                // attachment service and item as parameters.
                if ((bool)settingsProvider.OutlookSettings.AttachLinkToFiles.Value && !isEncrypted)
                {
                    var parameters =
                        new DummyAttachmentFlagParams(attachmentService, item);
                    flagRegistry.Get<FeatureFlag<DummyAttachmentFlagParams, bool>>(
                            "create-dummy-attachment-file")
                        .Execute(parameters);
                }
                // Message class and headers are set before the encrypted properties and share info
                // are stripped, and the item is sent only after both removals.
                item.SetMessageClassAndTransportHeaders(isEncrypted, sendSpec.ShareInfoList);

                item.RemoveEncryptedProperties();
                sendSpec.ShareInfoList.Clean(item);
                SendWithoutEvents(item);
                loggingService.Info($"{LogPrefix} Sent!");
                analyticsService.LogEvent(analyticsService.Events.Mail.SentEmail);
            }
            catch (Exception e)
            {
                // Only the encrypted flag and options are restored; the share info cleaned by
                // Clean is not put back.
                if (isEncrypted)
                {
                    // Restore the encryption properties so that the next attempt to send succeeds
                    item.SetIsEncryptedProperty(true);
                    item.SetEncryptedOptionsProperty(encryptedShareOptions);
                }
                Messenger.Current.Send(
                            new ErrorMessage
                            {
                                LogMessage = $"{LogPrefix} Finalize Send error.",
                                Exception = e,
                                WindowType = OutlookWindowType.Explorer
                            });
            }
        }

        /// <summary>
        /// Closes and clears the shared uploads warning, then sends with the add-in's item-send
        /// handler detached so this send is not prepared a second time. The finally block
        /// reattaches the handler even when Send throws.
        /// </summary>
        private void SendWithoutEvents(MailItem mailItem)
        {
            if (mailItem == null) throw new ArgumentNullException(nameof(mailItem));

            if (uploadsInProgressWarning != null)
            {
                uploadsInProgressWarning.Close();
            }
            uploadsInProgressWarning = null;

            var addinModule = ADXAddinModule.CurrentInstance as AddinModule;
            addinModule.RemoveItemSendEventHandler();
            try
            {
                mailItem.Send();
            }
            finally
            {
                addinModule.AddItemSendEventHandler();
            }
        }

        /// <summary>
        /// Enqueues an upload again only when the item has shares, every share is marked Sending,
        /// and all Sending shares have the same non-empty SendingUser. For example, three shares
        /// with two Sending yields nothing. Empty users never count as a mismatch: with users ""
        /// then "u", sendingUser becomes "" and then "u". Recipient resolution errors and any other
        /// failure are only logged.
        /// </summary>
        public void TryResumeInterruptedSend(MailItem item, OlDefaultFolders folder)
        {
            try
            {
                var sendingUploadFinished = true;
                var loginRequired = false;
                string sendingUser = null;
                var shareInfoList = item.GetShareInfoList();
                if (!shareInfoList.Any())
                {
                    return;
                }

                var sendableShareInfoList = new List<ShareInfoBase>();
                foreach (var shareInfo in shareInfoList)
                {
                    if (!shareInfo.Sending)
                    {
                        sendingUploadFinished = false;
                        continue;
                    }

                    sendableShareInfoList.Add(shareInfo);
                    if (shareInfo.Options.RequireLogin)
                    {
                        loginRequired = true;
                    }

                    if (String.IsNullOrEmpty(sendingUser))
                    {
                        sendingUser = shareInfo.SendingUser;
                    }
                    else if (shareInfo.SendingUser != sendingUser)
                    {
                        sendingUploadFinished = false;
                    }
                }

                //Only do this if there are sendable shares and uploading finished for all of them
                if ((sendableShareInfoList.Count > 0) & sendingUploadFinished)
                {
                    var sendSpec = new SendSpecification(item.EntryID ?? string.Empty, folder, sendableShareInfoList, item.GetIsEncryptedProperty(),
                                                item.Subject ?? string.Empty,
                                                (loginRequired ? item.GetRecipientEmails() : new RecipientsByType()),
                                                sendingUser);

                    uploadService.EnqueueUpload(sendSpec);
                }

            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Error resuming interrupted send");
            }
        }

        /// <summary>
        /// A null spec skips the move back to Drafts and the error is shown against the inspector;
        /// otherwise it is shown against the explorer.
        /// </summary>
        public void HandleFailedSend(SendSpecification sendSpec, Exception exception)
        {
            if (sendSpec != null)
            {
                MoveMessageBackToDraftsAndDisplay(sendSpec);
            }
            Messenger.Current.Send(new ErrorMessage
            {
                LogMessage = $"{LogPrefix} Handling failed send.",
                Exception = exception,
                WindowType = sendSpec != null ? OutlookWindowType.Explorer : OutlookWindowType.Inspector
            });
        }

        /// <summary>
        /// Moves the item named by the spec's EntryID back to Drafts. Move returns a new item, so
        /// the moved copy is preferred and the original is used when the move failed. Sending is
        /// cleared on the first SendShareInfo of the spec and on the workflows read from the item.
        /// Only a moved item is displayed and saved.
        /// </summary>
        private void MoveMessageBackToDraftsAndDisplay(SendSpecification sendSpec)
        {
            var sendSpecEntryId = sendSpec.EntryID;
            NameSpace nameSpace = null;
            MailItem closingItem = null;
            MAPIFolder draftsFolder = null;
            MailItem issueItem = null;
            try
            {
                try
                {
                    // Outlook seems to use the other version when a delayed send is cancelled
                    nameSpace = outlookApp.Session;
                    closingItem = nameSpace.GetItemFromID(sendSpecEntryId) as MailItem;
                    draftsFolder = nameSpace.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
                    // A failed lookup or move is logged and the reset steps below still run on
                    // whichever item reference was obtained.
                    issueItem = closingItem.Move(draftsFolder) as MailItem;
                }
                catch (Exception exc)
                {
                    loggingService.Error(exc, $"{LogPrefix} Unable to move item back to drafts folder");
                }

                var sendShareInfo = issueItem?.GetSendShareInfo(true) ?? closingItem?.GetSendShareInfo(true);
                if (sendShareInfo != null)
                {
                    var shareInfo = sendSpec.ShareInfoList.OfType<SendShareInfo>().FirstOrDefault();
                    shareInfo.Sending = false;
                    shareInfo.Save(issueItem ?? closingItem);
                }

                var workflowList = (issueItem ?? closingItem)?.GetWorkflowInfoList(true);
                if (workflowList != null)
                {
                    foreach (var shareInfo in workflowList)
                    {
                        shareInfo.Sending = false;
                        shareInfo.Save(issueItem ?? closingItem);
                    }
                }

                if (issueItem != null)
                {
                    loggingService.Info($"{LogPrefix} Moved item to drafts: {issueItem.EntryID}");
                    issueItem.Display();
                    issueItem.Save();
                }
            }
            finally
            {
                // All four COM references are released whether or not the move succeeded.
                ComObjectHelper.Release(nameSpace, closingItem, draftsFolder, issueItem);
            }
        }

        /// <summary>
        /// The action receives null when the ID resolves to something other than a MailItem. The
        /// session and mail item are released as soon as the action returns, so the action must not
        /// keep the item.
        /// </summary>
        public void FindMailItemByEntryID(string entryID, Action<MailItem> action)
        {
            NameSpace ns = null;
            MailItem mailItem = null;
            try
            {
                loggingService.Debug($"{LogPrefix} FindMailItemByEntryID called for entryID {entryID}");
                ns = outlookApp.Session;
                var tempItem = ns.GetItemFromID(entryID);
                mailItem = tempItem as MailItem;

                loggingService.Debug(
                    $"{LogPrefix} Found mailitem? {mailItem != null}: object type {tempItem?.GetType()}");
                action(mailItem);
            }
            finally
            {
                ComObjectHelper.Release(ns, mailItem);
            }
        }

        /// <summary>
        /// Same lookup as FindMailItemByEntryID, but the release waits until the awaited action has
        /// completed.
        /// </summary>
        public async Task FindMailItemByEntryIDAsync(string entryID, Func<MailItem, Task> action)
        {
            NameSpace ns = null;
            MailItem mailItem = null;
            try
            {
                loggingService.Debug($"{LogPrefix} FindMailItemByEntryID called for entryID {entryID}");
                ns = outlookApp.Session;
                var tempItem = ns.GetItemFromID(entryID);
                mailItem = tempItem as MailItem;

                loggingService.Debug(
                    $"{LogPrefix} Found mailitem? {mailItem != null}: object type {tempItem?.GetType()}");
                await action(mailItem);
            }
            finally
            {
                ComObjectHelper.Release(ns, mailItem);
            }
        }

        /// <summary>
        /// Acts on the first item in the folder for which ContainsTempIDs holds for the given temp
        /// IDs, and stops there. Throws when no item matches, which is what triggers the
        /// other-folder retry in FindMailItemAndExecute.
        /// </summary>
        private void FindMailItemByTempIDs(OlDefaultFolders folder, IEnumerable<ShareInfoBase> shareInfoList,
            Action<MailItem> action)
        {
            foreach (var item in folder.GetFolderContents())
            {
                if (item.ContainsTempIDs(shareInfoList.Select(t => t.TempID)))
                {
                    action(item);
                    return;
                }
            }

            throw new Exception($"{LogPrefix} Did not find message in {folder}");
        }

        /// <summary>
        /// With an empty EntryID the item is searched by temp IDs: first in the spec's folder, then
        /// in Outbox if that folder was Drafts, otherwise in Drafts. The catch also covers
        /// exceptions thrown by the action itself, which then leads to the second folder being
        /// searched. A failure in the second search propagates.
        /// </summary>
        public void FindMailItemAndExecute(SendSpecification sendSpec, Action<MailItem> action)
        {
            // Check for bad entry IDs or sync issues
            if (string.IsNullOrEmpty(sendSpec.EntryID))
            {
                try
                {
                    FindMailItemByTempIDs(sendSpec.Folder, sendSpec.ShareInfoList, action);
                }
                catch (Exception e)
                {
                    loggingService.Error(e, $"{LogPrefix} Error finding message in folder {sendSpec.Folder}");
                    if (sendSpec.Folder == OlDefaultFolders.olFolderDrafts)
                    {
                        FindMailItemByTempIDs(OlDefaultFolders.olFolderOutbox, sendSpec.ShareInfoList, action);
                    }
                    else
                    {
                        FindMailItemByTempIDs(OlDefaultFolders.olFolderDrafts, sendSpec.ShareInfoList, action);
                    }
                }

            }
            else
            {
                loggingService.Debug($"{LogPrefix} Calling FindMailItemByEntryID with sendSpec: {sendSpec.EntryID} folder: {sendSpec.Folder} isEncrypted: {sendSpec.IsEncrypted} sendingUser: {sendSpec.SendingUser} subject: {sendSpec.Subject}");
                FindMailItemByEntryID(sendSpec.EntryID, action);
            }
        }

        /// <summary>
        /// Builds a diagnostic text about the default store, the Drafts and Outbox folders, the
        /// session, the accounts and the stores. Any exception is appended to the text, so the
        /// result holds whatever was gathered up to that point.
        /// </summary>
        public string GetEnvironmentInfo()
        {
            var info = new StringBuilder();
            try
            {
                var ns = outlookApp.Session;
                var store = outlookApp.Session.DefaultStore;

                info.AppendLine(GetStoreInfo("Default Store info", store));

                var draftsFolder = ns.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
                info.AppendLine(GetFolderInfo("Drafts folder", draftsFolder));
                info.AppendLine(GetStoreInfo("---Drafts folder store", draftsFolder?.Store));

                var outboxFolder = ns.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);
                info.AppendLine(GetFolderInfo("Outbox folder", outboxFolder));
                info.AppendLine(GetStoreInfo("---Outbox folder store", outboxFolder?.Store));

                info.AppendLine($"Current profile name: {ns.CurrentProfileName}");
                info.AppendLine($"Current user: {ns.CurrentUser?.Address}");
                info.AppendLine($"Exchange connection mode: {ns.ExchangeConnectionMode}");
                info.AppendLine($"Exchange server name: {ns.ExchangeMailboxServerName}");
                info.AppendLine($"Exchange server version: {ns.ExchangeMailboxServerVersion}");

                info.AppendLine($"Number of accounts: {ns.Accounts.Count}");
                foreach (var account in ns.Accounts)
                {
                    var outlookAccount = account as Account;
                    info.AppendLine(GetAccountInfo("---Account", outlookAccount));
                    info.AppendLine(GetStoreInfo("-------Store", outlookAccount?.DeliveryStore));
                }

                info.AppendLine($"Number of stores: {ns.Stores.Count}");
                foreach (var o in ns.Stores)
                {
                    info.AppendLine(GetStoreInfo("----Store", o as Store));
                }
            }
            catch (Exception e)
            {
                info.AppendLine($"Exception thrown while getting environment info: {e}");
            }

            return info.ToString();
        }

        /// <summary>
        /// This helper and the two below return "header: is null" for a null object instead of
        /// throwing.
        /// </summary>
        private string GetStoreInfo(string header, Store store)
        {
            if (store == null)
            {
                return header + ": is null";
            }
            return
                $"{header}: Name '{store.DisplayName}' StoreID: '{store.StoreID}' Exchange Store Type: '{store.ExchangeStoreType}' IsCachedExchange: '{store.IsCachedExchange}' FilePath: '{store.FilePath}' IsOpen: '{store.IsOpen}'";
        }

        private string GetFolderInfo(string header, MAPIFolder folder)
        {
            if (folder == null)
            {
                return header + ": is null";
            }
            return
                $"{header}: Address book name: '{folder.AddressBookName}' EntryID: '{folder.EntryID}' Full Path: '{folder.FullFolderPath}' IsSharePointFolder: '{folder.IsSharePointFolder}' Name: '{folder.Name}' StoreID: '{folder.StoreID}'";
        }

        private string GetAccountInfo(string header, Account account)
        {
            if (account == null)
            {
                return header + ": is null";
            }
            return
                $"{header}: Name: '{account.DisplayName}' UserName: '{account.UserName}' Type: {account.AccountType} AutoDiscoverConnMode: {account.AutoDiscoverConnectionMode} ConnectionMode: {account.ExchangeConnectionMode} ServerName: {account.ExchangeMailboxServerName} ServerVersion: {account.ExchangeMailboxServerVersion}";
        }

        /// <summary>
        /// Clears the reopening flag and saves the item; errors are logged and swallowed so that
        /// PrepareItemForSend carries on.
        /// </summary>
        private void ClearUserProperties(MailItem mailItem)
        {
            if (mailItem == null)
            {
                loggingService.Error($"{LogPrefix} Can't clear user properties from null mailItem");
                return;
            }

            try
            {
                loggingService.Info($"{LogPrefix} Removing user properties from mailItem {mailItem.EntryID}");
                mailItem.ClearReOpeningAsNonModalFlag();
                mailItem.Save();
            }
            catch (Exception e)
            {
                loggingService.Error(e, $"{LogPrefix} Exception while removing user properies from mailItem {mailItem.EntryID}");
            }
        }
    }
}
