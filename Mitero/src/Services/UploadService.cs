/*
 * Queues outgoing send specifications and works through them one per tick of a timer that fires
 * once per start, and uploads local files to ShareFile with per-file retries and ribbon progress.
 * The constructor builds the shared uploader config, using registry overrides where present.
 * StartLoop arms the timer and, on a background thread, migrates temp folders and passes each
 * Outbox item to the mail service's TryResumeInterruptedSend. Each tick checks the sender and the
 * login, then hands one spec to the mail service; failed specs are counted and re-enqueued, and
 * the finally block restarts the timer. UploadErrorLogsAsync zips the log files and sends them
 * through UploadAsync.
 */
using ShareFile.Api.Client.Transfers.Uploaders;
using ShareFile.Api.Client.Transfers;
using ShareFile.Api.Client.Extensions;
using ShareFile.Api.Client;
using Mitero.ShareInfo;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using Mitero.Messages;
using System.Collections.Concurrent;
using OlDefaultFolders = Microsoft.Office.Interop.Outlook.OlDefaultFolders;
using Microsoft.Office.Interop.Outlook;
using Mitero.Mail;
using System.IO;
using System.Linq;
using System.Timers;
using Mitero.Models;
using Mitero.Services.Connection;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.ViewModels.MessageBox;
using Mitero.Helpers;
using System;
using System.Net;
using Mitero.Extensions;
using Mitero.Utility;
using System.Windows.Forms;
using Mitero.Settings.Legacy;
using Mitero.Exceptions;
using System.Threading.Tasks;
using System.Threading;
using Mitero.Localization;
using ShareFile.Api.Client.Models;
using Item = ShareFile.Api.Client.Models.Item;
using JalvaRa.Utils;
using FileInfo = System.IO.FileInfo;
using IO = System.IO;
using ShareFile.Api.Client.Exceptions;

namespace Mitero.Services
{
    public class UploadService : IUploadService
    {
        private const string LogPrefix = "[UploadService]";

        /// <summary>
        /// Used when the registry has no UploadTimeoutMs value; 120000 ms is two minutes.
        /// </summary>
        private const int UploadTimeoutMsDefault = 120000;

        /// <summary>
        /// In kilobytes; the constructor multiplies it by 1024 to get the initial part size in
        /// bytes.
        /// </summary>
        private const int UploadChunkSizeKBDefault = 160;

        private const int UploadLoopTimerIntervalNormal = 3000;

        /// <summary>
        /// 300000 ms is five minutes. A failed login switches the loop to this interval, and it
        /// goes back to normal only when some spec reaches the failure limit.
        /// </summary>
        private const int UploadLoopTimerIntervalReAuth = 300000;

        /// <summary>
        /// Outlook default folders scanned at startup for mail whose send was interrupted; at
        /// present only the Outbox.
        /// </summary>
        private readonly OlDefaultFolders[] OutboundMailFolders = new[]
        {
            OlDefaultFolders.olFolderOutbox
        };

        private readonly ILoggingService loggingService;
        private readonly IRibbonService ribbonService;
        private readonly ISettingsProvider settingsProvider;
        private readonly IDelayedActionService delayedActionService;
        /// <summary>
        /// AutoReset is false, so the timer fires once per Start. LoopTimer_Elapsed restarts it in
        /// its finally block, so a new tick is not raised while the previous async handler is still
        /// running.
        /// </summary>
        private readonly System.Timers.Timer loopTimer = null;
        /// <summary>
        /// Thread-safe FIFO shared by EnqueueUpload callers and the timer handler, which also
        /// re-enqueues failed specs at the tail.
        /// </summary>
        private readonly ConcurrentQueue<SendSpecification> uploadQueue;
        /// <summary>
        /// Built once here and passed to every uploader that UploadAsync creates.
        /// </summary>
        private FileUploaderConfig uploaderConfig;

        public UploadService(ILoggingService loggingService, IRibbonService ribbonService, ISettingsProvider settingsProvider, IDelayedActionService delayedActionService, IRegistryService registryService)
        {
            loggingService.Info($"{LogPrefix} Starting service.");
            this.loggingService = loggingService;
            this.ribbonService = ribbonService;
            this.settingsProvider = settingsProvider;
            this.delayedActionService = delayedActionService;
            loopTimer = new System.Timers.Timer
            {
                Interval = UploadLoopTimerIntervalNormal,
                AutoReset = false
            };
            loopTimer.Elapsed += LoopTimer_Elapsed;
            uploadQueue = new ConcurrentQueue<SendSpecification>();
            // Registry values override the defaults. With no chunk value the initial part is 160 *
            // 1024 = 163,840 bytes, and parts are capped at 16 * 1024 * 1024 = 16,777,216 bytes.
            uploaderConfig = new FileUploaderConfig
            {
                HttpTimeout = registryService.UploadTimeoutMs ?? UploadTimeoutMsDefault,
                PartConfig = new FilePartConfig()
                {
                    InitialPartSize = (registryService.UploadChunkSizeKb ?? UploadChunkSizeKBDefault) * 1024,
                    MaxPartSize = 16 * 1024 * 1024
                },
            };
            loggingService.Debug($"{LogPrefix} Upload Timeout = {uploaderConfig.HttpTimeout:N0} ms");
            loggingService.Debug($"{LogPrefix} Chunk Size = {uploaderConfig.PartConfig.InitialPartSize:N0} B");
        }

        /// <summary>
        /// This method can be executed on any thread.
        /// </summary>
        public void StartLoop()
        {
            loggingService.Info($"{LogPrefix} Starting upload loop timer.");
            // The timer starts before the background scan, so ticks can begin draining the queue
            // before interrupted sends have been checked.
            loopTimer.Start();
            // Migration and the Outbox scan run off the caller's thread so StartLoop returns at
            // once; IsBackground lets the process exit without waiting for them.
            new Thread(() =>
            {
                Mitero.Settings.Legacy.WorkspaceHelper.MigrateTempFolders();
                CheckForInterruptedUploads();
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// This method can be executed on any thread.
        /// </summary>
        public void StopLoop()
        {
            loggingService.Info($"{LogPrefix} Stopping upload loop timer.");
            loopTimer.Stop();
        }

        /// <summary>
        /// async void because this is an event handler. Every exception is caught inside it, so
        /// none reaches the timer, and each call processes at most one spec.
        /// </summary>
        private async void LoopTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            SendSpecification sendSpec = null;
            try
            {
                // An empty queue or a missing network returns without dequeuing, so the work stays
                // queued; the finally block still restarts the timer.
                if (uploadQueue.Count == 0)
                {
                    return; // Queue is empty.
                }

                if (!NetworkAvailability.IsAvailable())
                {
                    return;
                }

                // TryDequeue can still fail if another consumer emptied the queue after the Count
                // check above.
                if (!uploadQueue.TryDequeue(out sendSpec))
                {
                    return;
                }

                // The sender matches if it equals either the current user's Id or Username,
                // ignoring case. A mismatch fails the spec at once, with no retry.
                if (!string.Equals(settingsProvider.ShareFileSettings.User.Id, sendSpec.SendingUser, StringComparison.OrdinalIgnoreCase)
                    && !string.Equals(settingsProvider.ShareFileSettings.User.Username, sendSpec.SendingUser, StringComparison.OrdinalIgnoreCase))
                {
                    this.loggingService.Error($"Unable to send message: Current user name doesn't match sender: '{settingsProvider.ShareFileSettings.User.Username}' != '{sendSpec.SendingUser}'");
                    // HandleFailedSend is run through the delayed-action service and not directly
                    // on the timer thread.
                    await delayedActionService.ExecuteAsync(() => ServiceLocator.Current.GetInstance<IMailService>().HandleFailedSend(sendSpec, new FailedUploadException(Localized.MismatchedUserError)));
                    return;
                }

                var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
                var connectionService = ServiceLocator.Current.GetInstance<IConnectionService>();
                // LogIn is attempted only when the user is not already logged in online with a
                // live connection, because the || short-circuits.
                var online = (loginService.LoggedInOnline && connectionService.IsConnected()) || (await loginService.LogIn());

                if (online)
                {
                    try
                    {
                        // Success returns without touching the failure count, and the spec is not
                        // re-enqueued.
                        await ServiceLocator.Current.GetInstance<IMailService>().ProcessSentMailItemAsync(sendSpec);
                        return;
                    }
                    catch
                    {
                        // Any exception from processing counts as one failed round and falls
                        // through to the limit check below.
                        sendSpec.UploadFailureCount++;
                    }
                }
                else
                {
                    // The five-minute interval also applies to the specs processed after this one,
                    // until a spec reaches the limit.
                    this.loopTimer.Interval = UploadLoopTimerIntervalReAuth;
                    sendSpec.UploadFailureCount++;
                }
                
                // A message is given up after three failed rounds. Until then it goes back
                // to the tail of the queue, behind any messages enqueued since.
                if (sendSpec.UploadFailureCount >= 3)
                {
                    this.loopTimer.Interval = UploadLoopTimerIntervalNormal;
                    await delayedActionService.ExecuteAsync(() => ServiceLocator.Current.GetInstance<IMailService>().HandleFailedSend(sendSpec, new FailedUploadException(Localized.ConnectionError)));
                    return;
                }

                EnqueueUpload(sendSpec);
            }
            catch (System.Exception ex)
            {
                // Unexpected errors are reported through the messenger. A spec that was already
                // dequeued is counted and put back, and its limit is checked on a later tick.
                Messenger.Current.Send(new ErrorMessage() { LogMessage = $"{LogPrefix} Error in upload loop", Exception = ex });
                if (sendSpec != null)
                {
                    sendSpec.UploadFailureCount++;
                    EnqueueUpload(sendSpec);
                }
            }
            finally
            {
                loopTimer.Start();
            }
        }

        private void CheckForInterruptedUploads()
        {
            // The scan is queued on the delayed-action service and the returned task is not
            // awaited, so this method returns without waiting for the scan.
            delayedActionService.ExecuteAsync(() =>
            {
                loggingService.Info($"{LogPrefix} Checking for interrupted uploads.");
                foreach (var folder in OutboundMailFolders)
                {
                    foreach (MailItem item in folder.GetFolderContents())
                    {
                        // Each Outbox item is passed to the mail service together with the folder
                        // it came from.
                        ServiceLocator.Current.GetInstance<IMailService>().TryResumeInterruptedSend(item, folder);
                    }
                }
            });
        }

        /// <summary>
        /// Callers outside this class use this, and so does the loop to put failed specs back at
        /// the tail of the queue.
        /// </summary>
        public void EnqueueUpload(SendSpecification info)
        {
            info.ShareInfoList.ToList().ForEach(s => loggingService.Info($"{LogPrefix} Enqueueing {s.TempID}"));
            uploadQueue.Enqueue(info);
        }

        /// <exception cref="CancelSendException" />
        public async Task<UploadResult> UploadAsync(IEnumerable<SFFileInfo> files, DateTime expiration, Uri uploadTo, bool logUpload = false, SendShareInfo sendShareInfo = null, ZoneService? zoneService = null)
        {
            // Copies the input once so it can be counted, indexed and enumerated again without
            // enumerating the caller's sequence twice.
            var fileList = new List<SFFileInfo>(files);
            loggingService.Info($"{LogPrefix} Starting upload of {fileList.Count} files");

            Uri eeMessageItemUri = null;

            var uploadedItems = new List<Item>();

            // Progress is the sum of completedBytes over totalBytes. Items already on the server
            // are keyed by ItemID and live uploads by their uploader object. Example: files of 100
            // and 300 bytes, the first already on the server, give 100/400 at first, then 250/400
            // once the second reports 150 bytes.
            var totalBytes = fileList.Select(f => f.Size).Sum();
            var completedBytes = new Dictionary<object, long>();
            ribbonService.UpdateUploadProgressIndicator(0, totalBytes);

            // Format "n" gives 32 hex digits with no hyphens; only the first 10 are kept.
            string batchId = Guid.NewGuid().ToString("n").Substring(0, 10);

            try
            {
                for (int i = 0; i < fileList.Count; i++)
                {
                    var api = ServiceLocator.Current.GetInstance<IShareFileClient>();

                    // A file with an ItemID is already on the server. Only its metadata is
                    // fetched, and its full size counts as done; nothing is uploaded.
                    if (fileList[i].ItemID != null)
                    {
                        var item = await api.Items.GetItemAsync(fileList[i].ItemID);
                        item.url = item.GetUri();
                        uploadedItems.Add(item);
                        completedBytes[fileList[i].ItemID] = fileList[i].Size;
                        ribbonService.UpdateUploadProgressIndicator(completedBytes.Values.Sum(), totalBytes);
                    }
                    else
                    {
                        var file = new FileInfo(fileList[i].Path);
                        if (!file.Exists)
                        {
                            // One missing local file aborts the whole batch. The outer catch logs
                            // and rethrows, and items uploaded earlier stay on the server.
                            throw new FileNotFoundException($"{LogPrefix} Could not find upload target '{fileList[i].Path}'.");
                        }

                        while (!file.CanOpenFile() && !logUpload) // logs uploaded will not prompt user to close. instead we should just try and upload the logs. 
                        {
                            // Each pass shows an OK/Cancel dialog over the Outlook explorer. OK
                            // loops back to test the file again, and Cancel throws
                            // CancelSendException inside the action.
                            await delayedActionService.ExecuteAsync(() =>
                            {
                                var messageBoxViewModel = new MessageBoxViewModel()
                                {
                                    MessageHeaderText = Localized.FileAccessError,
                                    MessageText = file.Name + Localized.FileOpen,
                                    Buttons = MessageBoxButtonType.OkCancel,
                                    MessageIcon = MessageBoxIconType.WarningOrange
                                };

                                var messageBox = new MessageBoxHost(messageBoxViewModel);
                                messageBox.Text = Localized.FileAccessError;
                                var result = messageBox.ShowDialog(new OutlookWin32Window(OutlookWindowType.Explorer));
                                if (result == DialogResult.Cancel)
                                {
                                    throw new CancelSendException();
                                }
                            });
                        }

                        // One batch id is generated before the loop, so with several files every
                        // request carries the same BatchId shared across the batch.
                        loggingService.Info($"{LogPrefix} Uploading with batchID {batchId}");
                        // BatchId is set only when there is more than one file, and BatchLast
                        // marks the final index, so with three files only i = 2 is last.
                        // Cloud-native multipart is used only when a zone service is given and has
                        // the CloudNativeFileOps flag; otherwise the threaded method is used.
                        var uploadReq = new UploadSpecificationRequest()
                        {
                            CanResume = false,
                            BatchId = fileList.Count > 1 ? batchId : null,
                            BatchLast = i == fileList.Count - 1,
                            FileName = file.Name,
                            FileSize = file.Length,
                            Method = ((zoneService != null) && ((ZoneService)zoneService).HasFlag(ZoneService.CloudNativeFileOps)) ? UploadMethod.CloudNativeMultipart : UploadMethod.Threaded,
                            Parent = uploadTo,
                            Tool = "olp"
                        };

                        // For example, the second of three files is logged as "2 of 3".
                        var logName = $"{i + 1} of {fileList.Count}";
                        loggingService.Info($"{LogPrefix} Uploading {logName} with expiration {expiration}");
                        bool uploadSucceeded = false;
                        System.Exception uploadException = null;
                        IUploader uploader = null;
                        ActiveUploadState activeUploadState = null;

                        // Up to three attempts per file. The loop stops early on success, or on a
                        // break from the token or quota handlers.
                        for (int attempt = 1; attempt <= 3 && !uploadSucceeded; attempt++)
                        {
                            try
                            {
                                UploadedFile uploadedFile;
                                // The stream is reopened for each attempt and disposed before the
                                // item lookup.
                                using (var fileStream = file.OpenRead())
                                {
                                    // The first attempt uses the plain overload; later attempts
                                    // use the overload that also takes activeUploadState.
                                    uploader = attempt == 1
                                        ? api.GetFileUploader(uploadReq, fileStream, uploaderConfig, FileExpiration.GetExpirationDays(expirationDate: expiration))
                                        : api.GetFileUploader(activeUploadState, uploadReq, fileStream, uploaderConfig, FileExpiration.GetExpirationDays(expirationDate: expiration));

                                    // Each progress event records the bytes this uploader has sent
                                    // so far and pushes the new overall total to the ribbon.
                                    uploader.OnTransferProgress += (object sender, TransferEventArgs args) =>
                                    {
                                        completedBytes[sender] = args.Progress.BytesTransferred;
                                        ribbonService.UpdateUploadProgressIndicator(completedBytes.Values.Sum(), totalBytes);
                                    };

                                    // Only the first UploadedFile of the result is used.
                                    uploadedFile = (await uploader.UploadAsync()).First();

                                    uploadSucceeded = true;
                                }


                                // Log uploads skip the item lookup, so nothing is added to the
                                // result.
                                if (!logUpload & uploadSucceeded && uploadedFile != null)
                                {
                                    var item = await api.Items.GetItemAsync(uploadedFile.Id);
                                    item.url = item.GetUri();

                                    // An encrypted email message file is kept apart: its URI
                                    // becomes EEItemUri instead of joining UploadedFiles, and
                                    // sendShareInfo is not told about it. If there are several,
                                    // the last one wins.
                                    if (fileList[i].Type == SFFileType.EncryptedEmailMessage)
                                    {
                                        eeMessageItemUri = item.url;
                                    }
                                    else
                                    {
                                        uploadedItems.Add(item);
                                        sendShareInfo?.ProcessUploadedLocalFile(item, fileList[i].LocalFileId);
                                    }
                                }
                            }
                            catch (TokenRevokedOrExpiredException ex)
                            {
                                // An expired or revoked token stops the retries at once and raises
                                // the dialog message; the exception is rethrown after the loop.
                                loggingService.Error($"{LogPrefix} File uploading failed due to token revoke or expiry.");
                                Messenger.Current.Send(new DisplayTokenExpiredDialogMessage());
                                uploadException = ex;
                                break;
                            }
                            catch (ODataException ex) when (ex.ExceptionReason == ExceptionReason.ExceedsAccountSizeLimit ||
                                                            ex.ExceptionReason == ExceptionReason.ExceedsAccountSizeLimitWithRecommendedAction)
                            {
                                // An exceeded quota is not retried.
                                loggingService.Error($"{LogPrefix} Unable to upload file - hard quota exceeded.");
                                uploadException = ex;
                                break;
                            }
                            catch (System.Exception ex) when (IsCloudNativeMultiPartUpload(ex))
                            {
                                loggingService.Error(ex, $"{LogPrefix} Upload error {attempt}:");
                                uploadException = ex;

                                // Retry with threaded multi-part uploader
                                uploadReq.Method = UploadMethod.Threaded;
                            }
                            catch (System.Exception ex)
                            {
                                // Other errors are retried with the same request and method.
                                loggingService.Error(ex, $"{LogPrefix} Upload error {attempt}:");
                                uploadException = ex;
                            }
                        }

                        if (!uploadSucceeded)
                        {
                            // After three failed attempts or a break, the last recorded exception
                            // propagates out of UploadAsync; the generic exception covers the case
                            // where none was recorded.
                            if (uploadException != null)
                            {
                                throw uploadException;
                            }
                            else
                            {
                                throw new System.Exception($"Upload failed for {logName}");
                            }
                        }

                        // Cleared so that state from this file does not carry into the next one.
                        uploadException = null;
                        activeUploadState = null;
                    }
                }

                loggingService.Info($"{LogPrefix} Uploads successful");
            }
            catch (FileNotFoundException ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Could not find file {ex.FileName}");
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the ribbon indicator is always reset.
                ribbonService.ResetUploadProgressIndicator();
            }

            // UploadedFiles keeps input order and holds both items already on the server and newly
            // uploaded files other than the encrypted email message.
            return new UploadResult()
            {
                EEItemUri = eeMessageItemUri,
                UploadedFiles = uploadedItems
            };
        }

        /// <summary>
        /// Returns the receipt id even when the upload itself failed; it returns null only when
        /// zipping fails.
        /// </summary>
        public async Task<string> UploadErrorLogsAsync(string errorMessage)
        {
            loggingService.Info($"{LogPrefix} Last error prior to log upload {errorMessage}");

            // The default Guid format starts with eight hex digits before the first hyphen, so the
            // six characters kept are all hex.
            var logReceiptId = Guid.NewGuid().ToString().Substring(0, 6);

            // The name joins the receipt id, the version, the user's email and company ("Unknown"
            // when there is no user) and a UTC timestamp formatted yyyyMMdd_HHmmss.
            var zipName = $"{logReceiptId}_{Globals.Version}_{settingsProvider.ShareFileSettings.User?.Email ?? "Unknown"}_{settingsProvider.ShareFileSettings.User?.Company ?? "Unknown"}_{DateTimeOffset.UtcNow:yyyyMMdd_HHmmss}.zip";
            var zipLogFilePath = Path.Combine(Globals.AppDataPath, zipName);

            // Attempt to zip log files
            try
            {
                // Collects the *.txt files in the app data folder into a zip file that is written
                // to that same folder.
                await ZipHelper.ZipDirectoryByExtension(zipLogFilePath, new DirectoryInfo(Globals.AppDataPath), "*.txt");
                loggingService.Info($"{LogPrefix} Created Zip file with the logs.");
            }
            catch (System.Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Error occured during attempt to zip the log files.");
                return null;
            }

            try
            {
                var uploadTo = new Uri("https://logs.example/sf/v3/Shares(SHARE_ID)");
                var files = new[]
                {
                    SFFileInfo.NewLocal(zipName, new FileInfo(zipLogFilePath).Length, zipLogFilePath)
                };

                // logUpload: true skips the file-in-use prompt and the item lookups in
                // UploadAsync.
                var shareOptions = ShareOptions.DefaultForSend;
                shareOptions.Expiration = FileExpiration.GetExpirationDate(Expiration.Never);
                await this.UploadAsync(files, shareOptions.Expiration, uploadTo, logUpload: true);
            }
            catch (System.Exception ex)
            {
                // An upload failure is only logged; the zip is still deleted and the receipt id is
                // still returned.
                loggingService.Error(ex, $"{LogPrefix} Log upload failed");
            }

            try
            {
                // The zip is deleted whether or not the upload succeeded.
                IO.File.Delete(zipLogFilePath);
            }
            catch (System.Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to delete zip file after upload");
            }

            return logReceiptId;
        }

        /// <summary>
        /// Returns true for any UploadException or ODataException, logging which case applies, and
        /// false otherwise so the general catch handles the error. Because it runs as an exception
        /// filter, the logging happens while the filter is evaluated.
        /// </summary>
        private bool IsCloudNativeMultiPartUpload(System.Exception exception)
        {
            if (exception is UploadException uploadException)
            {
                loggingService.Warn($"{LogPrefix} Upload exception with Cloud Native multipart uploader, retrying with threaded uploader. StatusCode: {uploadException.StatusCode} Message: {uploadException.Message}");
                return true;
            }

            if (exception is ODataException odataException)
            {
                if (IsForbidden(odataException))
                {
                    loggingService.Warn($"{LogPrefix} Cloud Native multipart uploader disabled for this account, retrying with threaded uploader. Message: {odataException.Message}");
                }
                else
                {
                    loggingService.Warn(odataException, $"{LogPrefix} Couldn't get upload spec for cloud native multipart uploader, retrying with threaded uploader.");
                }
                return true;
            }

            return false;
        }

        private bool IsForbidden(ODataException ex)
        {
            // Only chooses the warning text in IsCloudNativeMultiPartUpload; an ODataException
            // returns true there either way.
            return ex.Code == HttpStatusCode.Forbidden && ex.ExceptionReason.Enum == ExceptionReason.UploadFileNameNotAllowed;
        }

    }
}
