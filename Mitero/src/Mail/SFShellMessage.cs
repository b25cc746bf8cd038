using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.ShareInfo;
using Newtonsoft.Json;

namespace Mitero.Mail
{
    /// <summary>
    /// A message handed over from one compose window to the next one: the "Send To" shell command
    /// and the reopening of a modal compose window leave it in marker.dat in the app data folder,
    /// and the next new compose window picks it up once (see ShellMessageHelper). It carries the
    /// share, subject, body, recipients and the local files to share.
    /// </summary>
    public class SFShellMessage
    {
        private const string LogPrefix = "[SFShellMessage]";
        private const string FileName = "marker.dat";

        public SendShareInfo Info { get; set; }
        public List<string> LocalFilePaths { get; set; } = new List<string>();
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public List<string> ToRecipients { get; set; } = new List<string>();
        public List<string> CcRecipients { get; set; } = new List<string>();
        public List<string> BccRecipients { get; set; } = new List<string>();

        private static string FilePath => Path.Combine(Globals.AppDataPath, FileName);

        /// <summary>
        /// Writes the message for the next compose window. The item's attachments are saved into
        /// the share's temp folder and handed over as local files.
        /// </summary>
        public static void SaveToFile(MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            var message = new SFShellMessage
            {
                Info = mailItem.GetSendShareInfo(skipUserConsistencyCheck: true) ?? new SendShareInfo(ShareOptions.DefaultForSend),
                Subject = mailItem.Subject ?? string.Empty,
                Body = mailItem.GetMailBody() ?? string.Empty
            };

            foreach (var recipient in mailItem.GetRecipients())
            {
                try
                {
                    var address = recipient.GetSmtpAddress();
                    switch ((OlMailRecipientType)recipient.Type)
                    {
                        case OlMailRecipientType.olCC: message.CcRecipients.Add(address); break;
                        case OlMailRecipientType.olBCC: message.BccRecipients.Add(address); break;
                        default: message.ToRecipients.Add(address); break;
                    }
                }
                catch (System.Exception ex)
                {
                    LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to keep a recipient");
                }
            }

            foreach (var attachment in mailItem.GetValidAttachments())
            {
                try
                {
                    Directory.CreateDirectory(message.Info.TempFolderPath);
                    var path = Path.Combine(message.Info.TempFolderPath, attachment.GetFileName());
                    attachment.SaveAsFile(path);
                    message.LocalFilePaths.Add(path);
                }
                catch (System.Exception ex)
                {
                    LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to save an attachment");
                }
            }

            Directory.CreateDirectory(Globals.AppDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(message));
            LoggingHelper.LoggingService.Info($"{LogPrefix} Saved shell message with {message.LocalFilePaths.Count} files");
        }

        /// <summary>
        /// Reads and deletes the waiting message; null when there is none or it cannot be read.
        /// </summary>
        public static SFShellMessage TryGetShellMessage()
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    return null;
                }

                var json = File.ReadAllText(FilePath);
                File.Delete(FilePath);

                var message = JsonConvert.DeserializeObject<SFShellMessage>(json);
                if (message == null)
                {
                    return null;
                }

                message.Info = message.Info ?? new SendShareInfo(ShareOptions.DefaultForSend);
                message.Info.Files = message.Info.Files ?? new List<SFFileInfo>();
                message.LocalFilePaths = message.LocalFilePaths.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
                return message;
            }
            catch (System.Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to read shell message");
                return null;
            }
        }
    }
}
