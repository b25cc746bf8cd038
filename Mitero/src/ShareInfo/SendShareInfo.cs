/*
 * Keeps the state of an outgoing share for one Outlook mail draft: the files to send, the share
 * options and a temporary id, stored as JSON in a user property of the mail item through Load and
 * Save. Local files and mail attachments are copied into a per-share temp folder and recorded as
 * local entries. ShareFile items are admitted only after a zone, provider and option compatibility
 * check, which shows a warning dialog when it refuses them. Validation methods check the files
 * against view-only and edit/download access rules. Clean drops the stored state and removes the
 * temp folder, and SFFileInfo describes each file and formats its size for display.
 */
using System.IO;
using Mitero.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using Mitero.EncryptedEmail;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Mail;
using Mitero.Services;
using Mitero.Services.Connection;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.ViewModels.MessageBox;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Application = System.Windows.Application;
using Exception = System.Exception;
using ShareAccessRightType = ShareFile.Api.Client.Models.ShareAccessRightType;

namespace Mitero.ShareInfo {
    public class SendShareInfo : ShareInfoBase {
        const string LogPrefix = "[SendShareInfo]";
        const string UserPropertyName = "ShareFileSendShareInfo";
        /// <summary>
        /// 104857600 bytes is 100 × 1024 × 1024; AddLocalFiles copies only files strictly smaller
        /// than this, and larger ones are referenced at their original path.
        /// </summary>
        const int MaxFileSizeToCopy = 104857600; // 100mb

        /// <summary>
        /// The only serialized file list. LocalFiles, ShareFileFiles, EEMessageFiles and the zone
        /// and provider values below are filtered from it on every read, so they follow any change
        /// to it and stay out of the JSON.
        /// </summary>
        public ICollection<SFFileInfo> Files { get; set; }

        /// <summary>
        /// Attachments to embed into the message.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<SFFileInfo> LocalFiles => Files.Where(f => f.Type == SFFileType.Local);

        /// <summary>
        /// ShareFile v3 Item's used for Linking
        /// </summary>
        [JsonIgnore]
        public IEnumerable<SFFileInfo> ShareFileFiles => Files.Where(f => f.Type == SFFileType.ShareFile || f.Type == SFFileType.ShareFileV3);

        /// <summary>
        /// Pre-encrypted email containing the true attachments.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<SFFileInfo> EEMessageFiles => Files.Where(f => f.Type == SFFileType.EncryptedEmailMessage);


        /// <summary>
        /// Zone id of the first ShareFile entry, or null when there is none; CanAddShareFileFiles
        /// treats it as the zone of the whole share, since only files matching it are let in.
        /// </summary>
        [JsonIgnore]
        public string CurrentZone => ShareFileFiles.Select(s => s.Zone?.Id).FirstOrDefault();

        /// <summary>
        /// Provider of the first ShareFile entry, or null when there is none; CanAddShareFileFiles
        /// compares it exactly, case included, against new connector files.
        /// </summary>
        [JsonIgnore]
        public string CurrentProvider => ShareFileFiles.Select(s => s.Provider).FirstOrDefault();

        [JsonIgnore]
        public bool HasConnectorFiles => ShareFileFiles.HasConnectorItems();

        [JsonIgnore]
        public override string Description => "Send";


        /// <summary>
        /// Used by JSON deserialization in Load; Files and all other state are filled from the
        /// stored JSON.
        /// </summary>
        [JsonConstructor]
        public SendShareInfo() { }

        /// <summary>
        ///     Create a new share for the first time
        /// </summary>
        public SendShareInfo(ShareOptions options) {
            Files = new List<SFFileInfo>();
            TempID = GenerateTempID();
            // URL starts equal to TempID, so ReplaceTempId leaves the body unchanged until URL is
            // set to another value.
            URL = TempID;
            Options = options;
            SendingUser = Ioc.ServiceLocator.GetInstance<ISettingsProvider>().ShareFileSettings.User.Id;
            Status = ShareStatus.Draft;
            LoggingHelper.LoggingService.Info($"{LogPrefix} Created Send Share Info {TempID}");
        }

        /// <summary>
        /// Returns null when the mail item has no stored share or when its JSON cannot be read.
        /// </summary>
        public static SendShareInfo Load(MailItem item) {
            return Load<SendShareInfo>(item, UserPropertyName);
        }

        public override void Save(MailItem item) {
            Save(item, UserPropertyName);
        }

        /// <summary>
        /// The stored property is removed first. The folder delete runs on a background thread
        /// because DeleteTempFolder can sleep a minute between failed attempts, and a background
        /// thread does not keep the process alive.
        /// </summary>
        public override void Clean(MailItem item) {
            Remove(item, UserPropertyName);
            var deleteThread = new Thread(DeleteTempFolder) { IsBackground = true };
            deleteThread.Start();
        }

        public override void InsertHtmlBanner(MailItem item, OutlookWindowType windowType)
        {
            Banner.HtmlBannerSend.Insert(item, this, windowType);
        }

        public override void InsertTextBanner(MailItem item, OutlookWindowType windowType)
        {
            Banner.TextBannerSend.Insert(item, this);
        }

        /// <summary>
        /// Adds each path as a local entry, preferring a copy in the temp folder so the share does
        /// not depend on the original file; paths that do not exist are logged and skipped.
        /// </summary>
        public void AddLocalFiles(IEnumerable<string> files) {
            foreach (var filepath in files) {
                var file = new FileInfo(filepath);

                if (!file.Exists) {
                    LoggingHelper.LoggingService.Error($"{LogPrefix} File missing {file.FullName}");
                    continue;
                }

                // HasConnectorFiles depends only on ShareFileFiles, which this loop never changes,
                // so the warning shows at the first existing file and nothing from the list is
                // added: local files cannot join connector files.
                if (HasConnectorFiles)
                {
                    var box = new MessageBoxHost(
                        new MessageBoxViewModel
                        {
                            MessageHeaderText = Localized.ConnectorShareGenericErrorTitle,
                            MessageText = Localized.ConnectorAndAltZoneProviderError,
                            MessageIcon = MessageBoxIconType.WarningOrange,
                            LinkText = Localized.ClickHereForMoreInformation,
                            LinkUrl = "https://docs.vendor.example/outlook-integration",
                        }) { Text = Localized.ConnectorShareGenericErrorTitle };
                    box.ShowDialog();
                    return;
                }

                SFFileInfo newFile = null;

                // Example: a 20 MB file is copied to TempFolderPath and the entry points at the
                // copy; a 150 MB file, or any file whose copy throws, keeps its original path.
                if (file.Length < MaxFileSizeToCopy)
                {
                    try
                    {
                        var tempFile = new FileInfo(Path.Combine(TempFolderPath, file.Name));
                        // If a file with the same name is already in the temp folder, no copy is
                        // made and newFile stays null, so the entry falls back to the original
                        // path below.
                        if (!tempFile.Exists)
                        {
                            Directory.CreateDirectory(TempFolderPath);
                            file.CopyTo(tempFile.FullName, true);
                            newFile = SFFileInfo.NewLocal(file.Name, file.Length, tempFile.FullName);
                        }
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LoggingService.Error(e, $"{LogPrefix} Error copying file to temp folder.");
                        newFile = null;
                    }
                }

                if (newFile == null) {
                    newFile = SFFileInfo.NewLocal(file.Name, file.Length, file.FullName);
                }
					

                // NewLocal gives every entry a new random LocalFileId, so adding the same path
                // twice gives two entries.
                Files.Add(newFile);
            }
        }

        /// <summary>
        /// Records the item a local file was uploaded to, so a retried send fetches that item
        /// instead of uploading the file again.
        /// </summary>
        public void ProcessUploadedLocalFile(ShareFile.Api.Client.Models.Item item, string localFileId) {
            // Matches on LocalFileId among local entries only; an unknown id leaves Files
            // unchanged.
            var file = Files.FirstOrDefault(f => f.Type == SFFileType.Local && f.LocalFileId == localFileId);
            if (file != null) {
                file.ItemID = item.Id;
            }
        }

        /// <summary>
        /// Check if the ShareFile files can be linked to the draft - enforce same zone.
        /// </summary>
        public bool TryAddSfFiles(MailItem item, IEnumerable<SFFileInfo> files) {
            // Either all files are added or none. CanAddShareFileFiles throws for a null item, a
            // null list or an empty list, and those exceptions reach the caller.
            if (CanAddShareFileFiles(item, files)) {
                files.ToList().ForEach(f => Files.Add(f));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every false result from inside the try, including a caught exception, shows one warning
        /// dialog from the finally block with the current errorMessage; the argument checks above
        /// the try throw instead and show nothing.
        /// </summary>
        bool CanAddShareFileFiles(MailItem item, IEnumerable<SFFileInfo> newFiles) {
            if (item == null) {
                throw new ArgumentNullException(nameof(item));
            }
            if (newFiles == null) {
                throw new ArgumentNullException(nameof(newFiles));
            }
            if (!newFiles.Any()) {
                throw new ArgumentException("File list empty", nameof(newFiles));
            }

            // Default message for refusals that set none of their own; only the login-option and
            // encryption cases below replace it.
            var errorMessage = Localized.ConnectorAndAltZoneProviderError;
            var compatibilityCheckSuccessful = false;
            
            try
            {
                // If new ShareFile files are from more than one zone, return false
                if (newFiles.Select(f => f.Zone?.Id).Distinct().Count() > 1) {
                    return false;
                }

                // If new ShareFile files are from different providers, return false
                if (newFiles.Select(f => f.Provider).Distinct().Count() > 1) {
                    return false;
                }

                // The checks above passed, so the first file's zone and provider stand for the
                // whole new list; files without a zone all count as the same null zone id.
                var firstZone = newFiles.First().Zone;
                var firstProvider = newFiles.First().Provider;

                if (HasConnectorFiles)
                {
                    // The files already in the share are connector files

                    if (newFiles.HasConnectorItems() == false)
                    {
                        // Attempting to add non-connector ShareFile item.
                        // Not allowed for CP files - return false.
                        return false;
                    }

                    // Zone ids compare case-insensitively and providers exactly; for example,
                    // existing zone "zA" and new zone "ZA" pass, but providers "x" and "X" fail.
                    if (!string.Equals(CurrentZone, firstZone?.Id, StringComparison.OrdinalIgnoreCase) || CurrentProvider != firstProvider)
                    {
                        // Attempting to add connector file with different zone or provider
                        // Not allowed for CP files - return false.
                        return false;
                    }
                }
                else if (newFiles.HasConnectorItems())
                {
                    string settingOption;
                    
                    // The option name only goes into the message; the refusal below applies when
                    // either login option is set.
                    if (Options.RequireLoginEmployeesAndClients)
                    {
                        settingOption = Localized.SignInEmployeesAndClients;
                    }
                    else
                    {
                        settingOption = Localized.SignInEmployeesOnly;
                    }
                    
                    if (Options.RequireLoginEmployeesAndClients || Options.RequireLoginEmployeesOnly)
                    {
                        // If "Specific people" is selected (RequireLogin is true), return false
                        errorMessage = $"{Localized.AccessOptionNotSupported}{Environment.NewLine}{Environment.NewLine}'{settingOption}'{Environment.NewLine}{Environment.NewLine}{Localized.ChooseADifferentAccessOption}";
                        return false;
                    }
                    
                    // A draft marked for encrypted email cannot take connector files.
                    if (EncryptedEmailManager.GetIsEncryptedProperty(item))
                    {
                        errorMessage = Localized.ConnectorAndEncryptedEmailError;
                        return false;
                    }
                    
                    // If files has connector items and Files is not empty, return false
                    if (Files.Any() || item.ValidAttachmentCount() > 0)
                    {
                        // Connector files must be the only content, so any existing entry of any
                        // type, or a valid attachment still on the mail, blocks them.
                        return false;
                    }
                }
                else
                {
                    // The files in the share are ShareFileV3

                    if (ShareFileFiles.Any())
                    {
                        // Attempting to add ShareFile files - check zone.
                        var connectorZone = firstZone;

                        // Only reached when the share already has ShareFile entries; an empty
                        // share, or one with only local files, takes new non-connector files from
                        // any single zone.
                        if (!string.Equals(connectorZone?.Id, CurrentZone, StringComparison.OrdinalIgnoreCase))
                        {
                            // Attempting to add files with a different zone
                            // Not allowed for SF files - return false.
                            return false;
                        }
                    }
                }

                // Set just before the one successful return, so the finally block stays silent.
                compatibilityCheckSuccessful = true;
                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.LoggingService.Error(e, "[SendShareInfo] Error checking attachment compatibility.");
                return false;
            }
            finally
            {
                if (!compatibilityCheckSuccessful)
                {
                    // The dialog is built inside a factory passed to the window manager, with a
                    // null second argument.
                    Ioc.ServiceLocator.GetInstance<IWindowManager>().ShowDialog(() =>
                    {
                        var messageBoxVm = new MessageBoxViewModel
                        {
                            MessageHeaderText = Localized.ConnectorShareGenericErrorTitle,
                            MessageText = errorMessage,
                            MessageIcon = MessageBoxIconType.WarningOrange,
                            LinkText = Localized.ClickHereForMoreInformation,
                            LinkUrl = "https://docs.vendor.example/outlook-integration"
                        };
                        return new MessageBoxHost(messageBoxVm)
                        {
                            Text = Localized.ConnectorShareGenericErrorTitle,
                        };
                    }, null);
                }
            }
        }

        /// <summary>
        /// Moves the mail's valid attachments into the share: each is saved to the temp folder,
        /// added as a local entry and then removed from the mail, and the share is then stored on
        /// the item. View-only and edit/download shares first check the attachments when online,
        /// and drop them all from the mail if the check fails.
        /// </summary>
        public void SaveAttachments(MailItem item)
        {

            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            LoggingHelper.LoggingService.Info("[SendShareInfo] Attempting to save Outlook attachments as ShareFile attachments.");

            var removeIndexes = new List<int>();
            var loginService = Ioc.ServiceLocator.GetInstance<ILoginService>();
            var connectionService = Ioc.ServiceLocator.GetInstance<IConnectionService>();


            // The checks run only when logged in online and connected; otherwise the attachments
            // are taken without them.
            if(Options.ViewOnly)
            {
                if (loginService.LoggedInOnline && connectionService.IsConnected())
                {
                    try
                    {

                        var sfFiles = new List<SFFileInfo>();

                        // ItemID briefly holds the attachment's index, so rejected attachments can
                        // be located again for removal.
                        foreach (var attachment in item.GetValidAttachments())
                        {
                            sfFiles.Add(new SFFileInfo()
                            {
                                Name = attachment.GetFileName(),
                                Size = attachment.Size,
                                ItemID = attachment.Index.ToString()
                            });
                        }

                        var viewOnlyValidationResult = ViewOnlyHelper.AreLocalFilesValidForViewOnly(sfFiles);
                        if (!viewOnlyValidationResult.IsAllowed)
                        {
							new MessageBoxHost(new MessageBoxViewModel
                            {
                                MessageText = viewOnlyValidationResult.ErrorMessage,
                                MessageIcon = MessageBoxIconType.WarningOrange,
                                LinkText = Localized.ClickHereForMoreInformation,
                                LinkUrl = "https://docs.vendor.example/view-only-access"
                            }).ShowDialog(new OutlookWin32Window(OutlookWindowType.Inspector));
                            // On rejection every valid attachment is removed from the mail without
                            // being added to Files, and the share is saved as it is.
                            sfFiles.ForEach(f => removeIndexes.Add(int.Parse(f.ItemID)));
                            RemoveAttachments(item, removeIndexes);
                            Save(item);
                            return;
                        }

                    }

                    catch (Exception exc)
                    {
                        // A failing check is logged and counted as passed, so the attachments are
                        // still saved below.
                        LoggingHelper.LoggingService.Error(exc, "[SendShareInfo] Error while checking view only compatibility.");
                    }
                }
                else
                {
                    LoggingHelper.LoggingService.Info("[SendShareInfo] Adding attachments to view-only share: Skipping compatibility check - not authenticated or offline.");
                }
            }

            else if (Options.ShareAccessRight?.AccessRightType == ShareAccessRightType.Edit || Options.ShareAccessRight?.AccessRightType == ShareAccessRightType.Download)
            {

                // The content-control check applies only to Edit or Download access; a null
                // ShareAccessRight matches neither and skips it.
                if (loginService.LoggedInOnline && connectionService.IsConnected())
                {
                    try
                    {
                        var sfFiles = new List<SFFileInfo>();

                        foreach (var attachment in item.GetValidAttachments())
                        {
                            sfFiles.Add(new SFFileInfo()
                            {
                                Name = attachment.GetFileName(),
                                Size = attachment.Size,
                                ItemID = attachment.Index.ToString()
                            });
                        }

                        var contentControlValidationResult = ContentControlHelper.AreLocalFilesValidForContentControl(sfFiles);
                        if (!contentControlValidationResult)
                        {
                            new MessageBoxHost(new MessageBoxViewModel
                            {
                                MessageText = Localized.ContentControlWarningOnFolderSelect,
                                MessageIcon = MessageBoxIconType.WarningOrange,
                            }).ShowDialog(new OutlookWin32Window(OutlookWindowType.Inspector));
                            sfFiles.ForEach(f => removeIndexes.Add(int.Parse(f.ItemID)));
                            RemoveAttachments(item, removeIndexes);
                            Save(item);
                            return;
                        }
                    }
                    catch (Exception exc)
                    {
                        LoggingHelper.LoggingService.Error(exc, "[SendShareInfo] Error while checking IRM compatibility.");
                    }
                }
                else
                {
                    LoggingHelper.LoggingService.Info("[SendShareInfo] Adding attachments to IRM share: Skipping compatibility check - not authenticated or offline.");
                }
            }
            

            // Reached for every share type once no check has rejected the attachments; each
            // attachment is handled on its own, so one failure is logged and the rest continue.
            foreach (var attachment in item.GetValidAttachments())
            {
                try
                {
                    var filename = attachment.GetFileName();

                    var filepath = Path.Combine(TempFolderPath, filename);

                    // Finds a free name: if report.pdf exists, report(1).pdf is tried, then
                    // report(2).pdf, up to report(20).pdf; once all 20 are taken, the exception
                    // skips this attachment.
                    for (int attempt = 0; File.Exists(filepath);)
                    {
                        if (attempt < 20)
                        {
                            filepath = Path.Combine(TempFolderPath,
                                GetNextDuplicateFileName(filename, ++attempt));
                        }
                        else
                        {
                            throw new Exception(
                                $"Tried to rename file {attempt} times and failed.");
                        }
                    }

                    // If creating the folder or the save throws, the save is tried once more; a
                    // second failure goes to the outer catch.
                    try
                    {
                        Directory.CreateDirectory(TempFolderPath);
                        attachment.SaveAsFile(filepath);
                    }
                    catch
                    {
                        attachment.SaveAsFile(filepath);
                    }

                    var file = new FileInfo(filepath);

                    // Only a file that is on disk after saving is added and its attachment marked
                    // for removal, so a failed save leaves the attachment on the mail.
                    if (file.Exists)
                    {
                        Files.Add(SFFileInfo.NewLocal(file.Name, file.Length, filepath));
                        removeIndexes.Add(attachment.Index);
                    }
                    else
                    {
                        LoggingHelper.LoggingService.Error("[SendShareInfo] Attachment save failed " + filepath);
                    }
                }
                catch (Exception exc)
                {
                    LoggingHelper.LoggingService.Error(exc, "[SendShareInfo] Error saving attachment");
                }
            }

            LoggingHelper.LoggingService.Info($"{LogPrefix} Added {removeIndexes.Count} attachments to share (tempID={TempID})");
            

            // Attachments leave the mail only after all saves, and Save then writes the updated
            // Files list to the item.
            RemoveAttachments(item, removeIndexes);
            Save(item);
        }

        /// <summary>
        /// Removes by index from highest to lowest, so removing one attachment cannot shift the
        /// index of one still to be removed; for example, indexes {1, 3} remove 3 and then 1. If
        /// the Attachments collection cannot be read, nothing is removed.
        /// </summary>
        static void RemoveAttachments(MailItem item, IEnumerable<int> indexes)
        {
            Attachments attachments = null;
            Attachment att = null;

            try
            {
                try
                {
                    attachments = item.Attachments;
                }
                catch (Exception e)
                {
                    LoggingHelper.LoggingService.Error(e, "[SendShareInfo] Unable to get Attachments property of MailItem while removing attachments.");
                }

                if (attachments == null) return;

                foreach (var i in indexes.OrderBy(i => i).Reverse())
                {
                    try
                    {
                        att = attachments[i];
                        if (att == null) continue;
                        attachments.Remove(att.Index);
                    }
                    finally
                    {
                        ComObjectHelper.Release(att);
                    }
                }
            }
            finally
            {
                ComObjectHelper.Release(attachments, att);
            }
        }

        /// <summary>
        /// Example: ("report.pdf", 2) gives "report(2).pdf"; a name without an extension only gets
        /// the suffix, e.g. "notes(2)".
        /// </summary>
        static string GetNextDuplicateFileName(string filename, int attempt) {
            var justFileName = Path.GetFileNameWithoutExtension(filename);
            var justExt = Path.GetExtension(filename);
            return $"{justFileName}({attempt}){justExt}";
        }
        /// <summary>
        /// Non-view-only shares always pass. Otherwise local files are checked first and their
        /// result is returned on refusal, then ShareFile files are checked as API items with Url
        /// parsed by new Uri, so each Url must be an absolute URI.
        /// </summary>
        public ViewOnlyValidationResult IsValidForViewOnly()
        {
            if (!Options.ViewOnly)
            {
                return new ViewOnlyValidationResult(true, null);
            }
            var localsValidationResult = ViewOnlyHelper.AreLocalFilesValidForViewOnly(LocalFiles);
            if (!localsValidationResult.IsAllowed)
            {
                return localsValidationResult; 
            }
            var sfFilesValidationResult = ViewOnlyHelper.AreShareFileFilesValidForViewOnly(ShareFileFiles.Select(f => new ShareFile.Api.Client.Models.Item()
            {
                FileName = f.Name,
                FileSizeBytes = f.Size, 
                url = new Uri(f.Url)
            }));
            return sfFilesValidationResult;
        }

        /// <summary>
        /// Only Edit or Download access is checked, and a null ShareAccessRight passes; with those
        /// rights, both the local files and the ShareFile files must pass.
        /// </summary>
        public bool IsValidForContentControl()
        {
            if (Options.ShareAccessRight?.AccessRightType != ShareAccessRightType.Edit
                && Options.ShareAccessRight?.AccessRightType != ShareAccessRightType.Download)
            {
                return true;
            }

            if (!ContentControlHelper.AreLocalFilesValidForContentControl(LocalFiles))
            {
                return false;
            }
                
            if(!ContentControlHelper.AreShareFileFilesValidForContentControl(ShareFileFiles.Select(f => new ShareFile.Api.Client.Models.Item(){FileName = f.Name, FileSizeBytes = f.Size, url = new Uri(f.Url)})))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true if any of the ShareFile files do not belong to the default zone.
        /// </summary>
        public bool HasZoneViolation() {
            // False when no default zone id is set or there are no ShareFile files; otherwise zone
            // ids compare case-insensitively, and a file with no zone counts as different.
            var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            return settingsProvider.ShareFileSettings.FileBox.Zone.Id != null && ShareFileFiles
                .Any(f => !string.Equals(f.Zone?.Id,
                    settingsProvider.ShareFileSettings.FileBox.Zone.Id,
                    StringComparison.OrdinalIgnoreCase));
        }

        public string GetSendMask() {
            // A banner culture, when set, replaces the configured send text with that culture's
            // localized default send text.
            return Options.BannerCulture == null ? Ioc.ServiceLocator.GetInstance<ISettingsProvider>().OutlookSettings.SendMask.Value : Options.BannerCulture.GetLocalizedResource(nameof(Mitero.Localization.Localized.DefaultSendText));
        }
    }

    /// <summary>
    /// One entry type for every file source, with fields filled according to Type. Local entries
    /// use Path and LocalFileId, plus ItemID once uploaded. ShareFile entries use Url, ItemID, Zone
    /// and Provider, and encrypted-email entries use Path.
    /// </summary>
    public class SFFileInfo {
        public SFFileType Type { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }

        /// <summary>
        /// Local file path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// ShareFile V3 item ID.
        /// </summary>
        public string ItemID { get; set; }

        /// <summary>
        /// ShareFile download URL
        /// </summary>
        public string Url { get; set; }
        public ShareFile.Api.Client.Models.Zone Zone { get; set; }

        /// <summary>
        /// File Provider
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Local file ID
        /// </summary>
        public string LocalFileId { get; set; }

        /// <summary>
        /// A missing FileSizeBytes becomes size 0.
        /// </summary>
        public static SFFileInfo ShareFileInfoSelector(ShareFile.Api.Client.Models.Item item) => NewShareFileV3(item.Name, item.FileSizeBytes ?? 0, item.url, item.Id, item.Zone, ((ShareFile.Api.Client.Models.ODataObject)item).GetProvider());

        /// <summary>
        /// Url keeps uri.OriginalString, the text the Uri was created from; uri must not be null.
        /// </summary>
        public static SFFileInfo NewShareFileV3(string name, long size, Uri uri, string itemID = null, ShareFile.Api.Client.Models.Zone zone = null, string provider = null) => new SFFileInfo {Type = SFFileType.ShareFileV3, Name = name, Size = size, Url = uri.OriginalString, ItemID = itemID, Zone = zone, Provider = provider};

        /// <summary>
        /// LocalFileId gets a random six-digit suffix such as LocalFile-004217, which is not
        /// checked against other entries.
        /// </summary>
        public static SFFileInfo NewLocal(string name, long size, string path) => new SFFileInfo {Type = SFFileType.Local, Name = name, Size = size, Path = path, LocalFileId = "LocalFile-" + ShareInfoBase.GetRandomIdString()};

        public static SFFileInfo NewEncryptedEmailMessage(string name, long size, string path) => new SFFileInfo { Type = SFFileType.EncryptedEmailMessage, Name = name, Size = size, Path = path};

        public static string PrettySize(long sizeBytes, int decimals) {
            return ToPrettySize(sizeBytes, decimals);
        }

        public string PrettySize(int decimals = 1, CultureInfo culture = null) {
            return ToPrettySize(Size, decimals, culture);
        }

        /// <summary>
        /// Picks the unit from the log base 1024 of the size (log2 / 10, since 1024 = 2^10): the
        /// integer part is the unit index, and 1024 raised to the fractional part is the shown
        /// number. For 1536 bytes, log2 ≈ 10.585 gives unitBase ≈ 1.0585, index 1 (KB) and
        /// 1024^0.0585 ≈ 1.5, so "1.5 KB".
        /// </summary>
        static string ToPrettySize(long sizeBytes, int decimals, CultureInfo culture = null) {
            string[] sizes = { 
                culture.GetLocalizedResource(nameof(Localized.FileSizeUnitB)),
                culture.GetLocalizedResource(nameof(Localized.FileSizeUnitKB)),
                culture.GetLocalizedResource(nameof(Localized.FileSizeUnitMB)),
                culture.GetLocalizedResource(nameof(Localized.FileSizeUnitGB))
            };

            var retStr = sizeBytes.ToString();
            var unitStr = sizes[0];
            // Zero or negative sizes print as "0" with the byte unit.
            if (sizeBytes <= 0) {
                retStr = "0";
            }
            else {
                double unitBase = Math.Log(sizeBytes, 2) / 10, // Log(sizeBytes, 1024)
                    scaled = Math.Pow(1024, unitBase - Math.Floor(unitBase));
                    var unitIndex = (int) unitBase;

                // Sizes past the largest unit stay in GB and are multiplied up; for example, 5 TiB
                // gives unitBase ≈ 4.23, and index 4 is past GB, so the number is multiplied by
                // 1024 once and shows as 5120 GB.
                if (unitIndex >= sizes.Length) {
                    var maxIndex = sizes.Length - 1;
                    var diffIndex = unitIndex - maxIndex;
                    var boost = Math.Pow(1024, diffIndex);
                    scaled *= boost;
                    unitIndex = maxIndex;
                }
                else if (unitBase < 0) {
                    LoggingHelper.LoggingService.Warn(
                        $"PrettySize failed. unitBase={unitBase}, sizeBytes={sizeBytes}");
                }

				// Without a culture the number is formatted with the current thread culture.
				if (culture != null)
                {
                    retStr = Math.Round(scaled, decimals).ToString(culture);
                }
                else
                {
                    retStr = Math.Round(scaled, decimals).ToString();
                }
                
                unitStr = sizes[unitIndex];
            }

            return string.Format("{0} {1}", retStr, unitStr);
        }
    }
}
