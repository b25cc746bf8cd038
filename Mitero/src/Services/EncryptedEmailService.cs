/*
 * Handles the encrypted-email (EE) toggle and the EE options dialog for the draft in the active
 * Outlook window, and prepares encrypted messages for sending. The toggle and the options dialog
 * each fetch the current mail item and read its share state and stored EE properties. They may
 * show warning or options dialogs, then write the EE flag and options back and refresh the ribbon,
 * send button text and banner. CheckIfReplyToEncryptedEmail stores the URL and entry id of a
 * received encrypted message in two public properties. At send time, ProcessEncryptedEmailAsync
 * prepares the encrypted email on the server, collects URIs for shared files, uploads local files
 * plus the EE message file, and completes the encrypted email with them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ShareFile.Api.Client.Entities;
using Mitero.EncryptedEmail;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Mail;
using Mitero.Models;
using Mitero.ShareInfo;
using Mitero.Wpf.Dialogs.CustomShareOptions;
using Mitero.Wpf.Dialogs.MessageBox;
using Microsoft.Office.Interop.Outlook;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using Mitero.Wpf.ViewModels.MessageBox;
using Inspector = Microsoft.Office.Interop.Outlook.Inspector;
using MessageBox = Mitero.Wpf.Dialogs.MessageBox.MessageBoxHost;
using SFFileInfo = Mitero.ShareInfo.SFFileInfo;
using ShareAccessRightType = ShareFile.Api.Client.Models.ShareAccessRightType;
using Mitero.Utility;
using Mitero.Services.Banner;
using Mitero.Services.Analytics;
using Events = Mitero.Services.Analytics.Events;

namespace Mitero.Services
{
    /// <summary>
    /// All collaborators are injected through the constructor and never replaced. The only mutable
    /// state is the two reply properties below.
    /// </summary>
    public class EncryptedEmailService : IEncryptedEmailService
    {
        private const string LogPrefix = "[EncryptedEmailService]";
        /// <summary>
        /// Each command uses this to look up the active explorer or inspector; no window or item is
        /// cached between calls.
        /// </summary>
        private readonly Application outlookApp;
        private readonly ILoggingService loggingService;
        private readonly IRibbonService ribbonService;
        private readonly IAttachmentService attachmentService;
        private readonly ISettingsProvider settingsProvider;
        private readonly IBannerService bannerService;
        private readonly IAnalyticsService analyticsService;

        /// <inheritdoc />
        public Uri NextMessageEncryptedReplyUrl { get; set; }

        /// <inheritdoc />
        public string NextMessageEncryptedReplyEntryId { get; set; }

        public EncryptedEmailService(
            Application outlookApp,
            ILoggingService loggingService,
            IRibbonService ribbonService,
            IAttachmentService attachmentService,
            ISettingsProvider settingsProvider,
            IBannerService bannerService,
            IAnalyticsService analyticsService)
        {
            this.outlookApp = outlookApp;
            this.loggingService = loggingService;
            this.ribbonService = ribbonService;
            this.attachmentService = attachmentService;
            this.settingsProvider = settingsProvider;
            this.bannerService = bannerService;
            this.analyticsService = analyticsService;
        }

        /// <inheritdoc />
        public void ToggleEncryptedEmail(OutlookWindowType windowType, bool pressed, bool promptForOptions = false)
        {
            // These are held in locals so the finally block can release every COM object obtained
            // here, whether the method returns early, throws or completes.
            Explorer explorer = null;
            Inspector inspector = null;
            MailItem mailItem = null;

            try
            {
                loggingService.Info($"{LogPrefix} User toggled EE for MailItem in active {windowType.ToString()}, pressed={pressed}");

                if (windowType == OutlookWindowType.Explorer)
                {
                    // In the main window the draft is an inline response in the reading pane. A
                    // null explorer gives a null item through ?. and the method stops below.
                    explorer = outlookApp.ActiveExplorer();
                    mailItem = explorer?.ActiveInlineResponse();
                }
                else //Inspector
                {
                    inspector = outlookApp.ActiveInspector();
                    // The as cast leaves mailItem null when the inspector shows a non-mail item,
                    // which the null check below handles.
                    mailItem = inspector?.CurrentItem as MailItem;
                }

                if (mailItem == null)
                {
                    loggingService.Error("[EncryptedEmailService] Unable to get MailItem for active " + windowType.ToString());
                    return;
                }

                // This is the share state for files attached through the add-in; it is null when
                // the message carries no such share.
                SendShareInfo sendShareInfo = mailItem.GetSendShareInfo();

                // If banner has been physically removed cleanly remove the sendShareInfo
                if (sendShareInfo != null && mailItem.HasBannerBeenRemoved(sendShareInfo.TempID))
                {
                    // If the user deleted the banner from the body, the share is discarded first.
                    // The access-right, connector and zone checks below then don't block on a
                    // share that is no longer shown.
                    sendShareInfo.Clean(mailItem);
                    sendShareInfo = null;
                }

                // Block Access Rights other than View and Download
                if (sendShareInfo?.Options?.ShareAccessRight != null &&
                    sendShareInfo.Options?.ShareAccessRight?.AccessRightType != ShareAccessRightType.ViewAndDownload)
                {
                    // Encryption is only allowed with the view-and-download access right. Any
                    // other right shows a warning, and OK opens the share options dialog without
                    // waiting so the user can change it. Either way the toggle is abandoned and
                    // nothing is written to the item.
                    var messageBox = new MessageBoxHost(new MessageBoxViewModel()
                    {
                        MessageHeaderText = Localized.EEAndAccessRightsWarningMessageHeader,
                        MessageText = Localized.EEAndAccessRightsWarningMessage,
                        Buttons = MessageBoxButtonType.MessageOptions,
                        MessageIcon = MessageBoxIconType.WarningOrange
                    })
                    {
                        Text = Localized.ConnectorShareGenericErrorTitle
                    };

                    if (messageBox.ShowDialog(new OutlookWin32Window(windowType)) == System.Windows.Forms.DialogResult.OK)
                    {
                        loggingService.Debug("[EncryptedEmailService] Launching send share custom options dialog to change IRM setting.");
                        ServiceLocator.Current.GetInstance<IAttachmentService>().ShowShareOptionsDialogAsync(windowType).Forget();
                    }

                    return;
                }

                // block on connector
                if (sendShareInfo != null && sendShareInfo.HasConnectorFiles)
                {
                    // Connector files block EE. The user is told why and the method returns with
                    // the item unchanged.
                    var messageBox = new MessageBoxHost(new MessageBoxViewModel()
                    {
                        MessageHeaderText = Localized.ConnectorShareGenericErrorTitle,
                        MessageText = Localized.ConnectorAttachmentsEncryptedEmailError,
                        MessageIcon = MessageBoxIconType.WarningOrange,
                        LinkText = Localized.ClickHereForMoreInformation,
                        LinkUrl = "https://docs.filevendor.example/en-us/outlook-addin"
                    })
                    {
                        Text = Localized.ConnectorShareGenericErrorTitle
                    };

                    messageBox.ShowDialog(new OutlookWin32Window(windowType));
                    return;
                }
                
                // block enabling ee on zone violations
                if (sendShareInfo != null && sendShareInfo.HasZoneViolation())
                {
                    // Files stored in more than one zone also block enabling EE. Like the checks
                    // above, this returns before any property is written.
                    var messageBox = new MessageBoxHost(new MessageBoxViewModel()
                    {
                        MessageText = Localized.FilesAndEEMultipleZoneWarning,
                        MessageIcon = MessageBoxIconType.WarningOrange,
                    })
                    {
                        Text = Localized.FilesInMultipleZonesTitle
                    };

                    messageBox.ShowDialog(new OutlookWin32Window(windowType));
                    return;
                }

                // These are the options already saved on the item and may be null. Later steps
                // substitute ShareOptions.DefaultForEncryptedEmail whenever the value is still
                // null.
                ShareOptions shareOptions = EncryptedEmailManager.GetEncryptedShareOptions(mailItem);

                if (promptForOptions)
                {
                    loggingService.Debug("[EncryptedEmailService] Showing per-message EE options dialog.");
                    // If promptForOptions the button was toggled to on, and this dialog was shown to enter the encrypt and share options
                    var customOptionsHost = new CustomShareOptionsHost(shareOptions, requireLogin: false, encrypted: true);

                    // OK forces pressed to true whatever the caller passed, and the dialog result
                    // replaces the stored options. Cancel returns before anything is written.
                    if (customOptionsHost.ShowDialog(new OutlookWin32Window(windowType)) == System.Windows.Forms.DialogResult.OK)
                    {
                        pressed = true;
                        shareOptions = customOptionsHost.Result;
                    }
                    else //User canceled the dialog
                    {
                        loggingService.Info("[EncryptedEmailService] User canceled EE options dialog.");
                        return;
                    }

                    // If there is a sendshare, update the options and visualy insert the banner
                    if (sendShareInfo != null)
                    {
                        // This keeps the attached share's options in step with the EE options and
                        // redraws the banner asynchronously without awaiting it.
                        sendShareInfo.Options = shareOptions;
                        bannerService.InsertBannerAsync(sendShareInfo, windowType).Forget();
                    }
                }

                // A draft that already carries an encrypted reply URL never has the toggle value
                // written here, so pressed has no effect. The ribbon is just redrawn as an
                // encrypted reply.
                if (EncryptedEmailManager.GetEncryptedReplyUrlProperty(mailItem) != null)
                {
                    if (windowType == OutlookWindowType.Explorer)
                    {
                        ribbonService.RefreshInlineResponseRibbonEeControls(isEncrypted: true, isReply: true);
                    }
                    else
                    {
                        ribbonService.RefreshInspectorRibbonEeControls(isEncrypted: true, isReply: true);
                    }

                    return;
                }

                // Both the flag and the options are persisted on the item, and the options are
                // written even when EE is being turned off.
                EncryptedEmailManager.SetIsEncryptedProperty(mailItem, pressed);
                EncryptedEmailManager.SetEncryptedOptionsProperty(mailItem, shareOptions ?? ShareOptions.DefaultForEncryptedEmail);

                // Analytics are logged only for plain toggles; the per-message dialog path skips
                // them.
                if (!promptForOptions)
                {
                    SendEventToPendoForEE(pressed, shareOptions ?? ShareOptions.DefaultForEncryptedEmail);
                }

                // The branch follows the flag as read back from the item, not the local pressed
                // value.
                if (EncryptedEmailManager.GetIsEncryptedProperty(mailItem))
                {
                    // Turning EE on converts existing valid attachments with the same options just
                    // stored. With zero valid attachments nothing is converted.
                    if (mailItem.ValidAttachmentCount() > 0)
                    {
                        attachmentService.ConvertAllAttachments(mailItem, windowType, shareOptions ?? ShareOptions.DefaultForEncryptedEmail);
                    }

                    // The call receives whichever of explorer or inspector matches the window
                    // type; the other local is still null.
                    ribbonService.SetSendButtonText(windowType == OutlookWindowType.Explorer ? explorer : (object)inspector);
                }
                else
                {
                    ribbonService.ClearSendButtonText(windowType == OutlookWindowType.Explorer ? explorer : (object)inspector);
                }

                // The ribbon mirrors pressed. For example, pressed=false in an inspector gives
                // RefreshInspectorRibbonEeControls(isEncrypted: false, isReply: false).
                if (windowType == OutlookWindowType.Explorer)
                {
                    ribbonService.RefreshInlineResponseRibbonEeControls(isEncrypted: pressed, isReply: false);
                }
                else
                {
                    ribbonService.RefreshInspectorRibbonEeControls(isEncrypted: pressed, isReply: false);
                }
            }
            catch (Exception e)
            {
                loggingService.Error(e, "[EncryptedEmailService] Error in encrypt email button clicked method");
                
                // On failure the ribbon is redrawn with the opposite of pressed, so a click that
                // turned the button on shows it off again.
                if (windowType == OutlookWindowType.Explorer)
                {
                    ribbonService.RefreshInlineResponseRibbonEeControls(isEncrypted: !pressed, isReply: false);
                }
                else
                {
                    ribbonService.RefreshInspectorRibbonEeControls(isEncrypted: !pressed, isReply: false);
                }
            }
            finally
            {
                // The COM references are released on every exit path. The local for the unused
                // window type is passed as null.
                ComObjectHelper.Release(explorer, inspector, mailItem);
            }
        }

        /// <inheritdoc />
        public void ShowOptionsDialog(OutlookWindowType windowType)
        {
            loggingService.Info("[EncryptedEmailService] Launched EE custom share options dialog from " + windowType.ToString() + " ribbon launcher");

            Explorer explorer = null;
            Inspector inspector = null;
            MailItem mailItem = null;

            try
            {
                if (windowType == OutlookWindowType.Explorer)
                {
                    explorer = outlookApp.ActiveExplorer();
                    mailItem = explorer?.ActiveInlineResponse();
                }
                else //Inspector
                {
                    inspector = outlookApp.ActiveInspector();
                    mailItem = inspector?.CurrentItem as MailItem;
                }

                if (mailItem == null)
                {
                    loggingService.Error("[EncryptedEmailService] Unable to get active MailItem for " + windowType.ToString());
                    return;
                }

                // Unlike the toggle, this path runs no access-right, connector or zone checks and
                // leaves the EE flag as it is. It only edits the stored options.
                SendShareInfo sendShareInfo = mailItem.GetSendShareInfo();
                ShareOptions shareOptions = EncryptedEmailManager.GetEncryptedShareOptions(mailItem);

                var customOptionsHost = new CustomShareOptionsHost(shareOptions, requireLogin: false, encrypted: true);

                if (customOptionsHost.ShowDialog(new OutlookWin32Window(windowType)) == System.Windows.Forms.DialogResult.OK)
                {
                    // Options are saved only on OK; cancel leaves the item unchanged.
                    shareOptions = customOptionsHost.Result;

                    EncryptedEmailManager.SetEncryptedOptionsProperty(mailItem, shareOptions);

                    // Update the sendShareInfo istelf and banner if there is a file
                    if (sendShareInfo != null && !mailItem.HasBannerBeenRemoved(sendShareInfo.TempID))
                    {
                        // The share is updated only while its banner is still in the body. A
                        // removed banner is left alone here, not cleaned as in the toggle.
                        sendShareInfo.Options = shareOptions;
                        bannerService.InsertBannerAsync(sendShareInfo, windowType).Forget();
                    }
                }
            }
            catch (Exception e)
            {
                loggingService.Error(e, "[EncryptedEmailService] Unable to launch EE custom options dialog from ribbon launcher");
            }
            finally
            {
                ComObjectHelper.Release(explorer, inspector, mailItem);
            }
        }

        /// <inheritdoc />
        public void CheckIfReplyToEncryptedEmail(MailItem mailItem)
        {
            if (mailItem == null)
            {
                loggingService.Error("[EncryptedEmailService] CheckIfReplyToEncryptedEmail called with MailItem=null");
                return;
            }

            // The method does nothing unless the account preference enables EE. A null preference
            // counts as disabled through GetValueOrDefault.
            if (!settingsProvider.ShareFileSettings.Account.Preferences.EnableEncryptedEmailForOutlookPlugin.GetValueOrDefault())
            {
                return;
            }

            // The item's encrypted-email link decides whether it is an encrypted message at all; a
            // null, empty or whitespace value means it is not.
            var encryptedEmailUrl = mailItem.GetEncryptedEmailUrl();
            if (string.IsNullOrWhiteSpace(encryptedEmailUrl))
            {
                return;
            }

            // This blocks the calling thread until the async lookup finishes.
            global::ShareFile.Api.Client.Models.EncryptedEmail eEmail = EncryptedEmailManager.GetEncryptedEmailAsync(encryptedEmailUrl).Result;

            if (eEmail == null)
            {
                return; //if there isn't an encrypted email then this isn't a reply to encrypted email
            }

            // These record the encrypted email's URL and the received item's entry id. This class
            // only sets the two properties and never resets them.
            NextMessageEncryptedReplyUrl = eEmail.url;
            NextMessageEncryptedReplyEntryId = mailItem.EntryID;
        }

        /// <inheritdoc />
        public Task<SendSpecification> ProcessEncryptedEmailAsync(SendSpecification sendSpec)
        {
            // The argument check runs synchronously, so a null spec throws to the caller at once
            // rather than inside the returned task.
            if (sendSpec == null) throw new ArgumentNullException(nameof(sendSpec));

            return ProcessEncryptedEmailInternalAsync(sendSpec);
        }

        public async Task<SendSpecification> ProcessEncryptedEmailInternalAsync(SendSpecification sendSpec)
        {
            loggingService.Info("[EncryptedEmailService] Preparing encrypted email for sending.");
            global::ShareFile.Api.Client.Models.EncryptedEmail eEmail = null;
            // The item is looked up by entry id and handed to the callback, which prepares the
            // encrypted email on the server. eEmail stays null if the callback never assigns it or
            // assigns null, and the check below then throws.
            await ServiceLocator.Current.GetInstance<IMailService>().FindMailItemByEntryIDAsync(sendSpec.EntryID,
                async (m) => { eEmail = await EncryptedEmailManager.PrepareToSendAsync(m, sendSpec); });

            if (eEmail == null)
            {
                throw new EncryptedEmailException("Encrypted email preparation failed.");
            }

            // Only the first SendShareInfo in the spec is used.
            var sendInfo = sendSpec.ShareInfoList.OfType<SendShareInfo>().FirstOrDefault();
            if (sendInfo == null)
            {
                loggingService.Error("[EncryptedEmailService] Unable to get share info for encrypted email.");
                throw new EncryptedEmailException("SendShareInfo is null.");
            }

            loggingService.Info("[EncryptedEmailService] Processing send share for encrypted email: " + sendInfo.TempID);

            var api = ServiceLocator.Current.GetInstance<IInternalShareFileClient>();
            var itemUris = new List<Uri>();
            Uri eeItemUri = null;

            // V3 files already carry a usable URL. Older items are resolved to their final URI
            // through the API by item id, and files of any other type add nothing.
            foreach (var file in sendInfo.ShareFileFiles)
            {
                if (file.Type == SFFileType.ShareFileV3)
                {
                    itemUris.Add(new Uri(file.Url));
                }
                else if (file.Type == SFFileType.ShareFile)
                {
                    itemUris.Add(await api.Items.GetFinalUriAsync(file.ItemID));
                }
            }

            // The EE message body travels as a local file: the first EE message file, if any, is
            // uploaded along with the share's other local files.
            var localFiles = sendInfo.LocalFiles.ToList();
            var eeItemFile = sendInfo.EEMessageFiles.FirstOrDefault();
            if (eeItemFile != null) 
                localFiles.Add(eeItemFile);

            // With no local files nothing is uploaded and eeItemUri stays null, so the check below
            // throws.
            if (localFiles.Any())
            {
                var uploadService = ServiceLocator.Current.GetInstance<IUploadService>();
                // Uploads go under the encrypted email's URL with the share's expiration. They use
                // the zone services of the configured encrypted-email folder, or null when that
                // folder or its zone is missing.
                var uploadResult = await uploadService.UploadAsync(
                    localFiles.ToList(),
                    sendInfo.Options.Expiration,
                    eEmail.url,
                    logUpload: false,
                    sendShareInfo: sendInfo,
                    zoneService: settingsProvider.ShareFileSettings.EncryptedEmailFolder?.Zone?.ZoneServices);

                // Uploaded file URLs join the attachment list, while the message item's URI comes
                // separately from EEItemUri.
                itemUris.AddRange(uploadResult.UploadedFiles.Select(x => x.url));
                eeItemUri = uploadResult.EEItemUri;
            }

            if (eeItemUri == null)
            {
                loggingService.Error("[EncryptedEmailService] EE message Item not found after upload");
                throw new EncryptedEmailException("Encrypted email message upload failed.");
            }

            // For example, two shared files plus one uploaded local file give three attachment
            // Items, and the uploaded message item becomes Message.
            var eeSendParams = new EncryptedEmailSendParams
            {
                Message = new Item { url = eeItemUri },
                Attachments = itemUris.Select(u => new Item { url = u })
            };

            // Completion is awaited before analytics and the URL update, so if it throws,
            // sendInfo.URL keeps its old value.
            await api.EncryptedEmails.Complete(eEmail.url, eeSendParams).ExecuteAsync();
            // Files.Count > 1 records whether more than one file was shared.
            analyticsService.LogEvent(analyticsService.Events.Mail.SentEncryptedEmail(
                sendInfo.Options.RequireLogin, sendInfo.Files.Count > 1));

            // The share's URL becomes the encrypted email's URI, and the same spec object is
            // returned to the caller.
            sendInfo.URL = eEmail.Uri.ToString();
            return sendSpec;
        }

        /// <summary>
        /// This logs the EE toggle for analytics. Turning EE on records notifications, access
        /// level, expiration in days and banner culture; turning it off records only the Off
        /// result.
        /// </summary>
        private void SendEventToPendoForEE(bool pressed, ShareOptions options)
        {
            if (pressed)
            {
                var eventItems = new Dictionary<object, object>
                {
                    { Events.ShareOptionsEventItemsName.Notifications, options.Notify },
                    { Events.ShareOptionsEventItemsName.AccessOptions, options.GetShareAccessLevel() },
                    { Events.ShareOptionsEventItemsName.Expiration, FileExpiration.GetExpirationDays(options.Expiration) },
                    { Events.ShareOptionsEventItemsName.SelectedBannerCulture, options.BannerCulture }
                };

                analyticsService.LogEvent(analyticsService.Events.Share.SaveEncryptionShareOptions(Events.ShareOptionsEventResult.On, eventItems));
            }
            else
            {
                analyticsService.LogEvent(analyticsService.Events.Share.SaveEncryptionShareOptions(Events.ShareOptionsEventResult.Off));
            }
        }
    }
}
