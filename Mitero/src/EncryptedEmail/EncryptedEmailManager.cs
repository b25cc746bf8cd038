using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Mitero.Helpers;
using Mitero.Mail;
using Mitero.Models;
using Mitero.ShareInfo;
using Newtonsoft.Json;
using ShareFile.Api.Client;
using EncryptedEmailModel = ShareFile.Api.Client.Models.EncryptedEmail;

namespace Mitero.EncryptedEmail
{
    /// <summary>
    /// The encrypted-email state of a draft (kept in user properties on the item, removed before
    /// the send) and the calls that turn a draft into an encrypted email and read one back.
    /// </summary>
    public static class EncryptedEmailManager
    {
        private const string LogPrefix = "[EncryptedEmailManager]";
        private const string IsEncryptedPropertyName = "ShareFileIsEncrypted";
        private const string EncryptedOptionsPropertyName = "ShareFileEncryptedOptions";
        private const string EncryptedReplyUrlPropertyName = "ShareFileEncryptedReplyUrl";
        private const string MessageFileName = "message.html";

        /// <summary>
        /// Images carried inside the HTML as data URIs: group 1 is the MIME type, group 2 the
        /// base64 data.
        /// </summary>
        private static readonly Regex DataUriImage = new Regex(
            "src\\s*=\\s*[\"']data:(image/[a-zA-Z0-9.+-]+);base64,([^\"']+)[\"']", RegexOptions.IgnoreCase);

        public static bool GetIsEncryptedProperty(this MailItem mailItem)
        {
            return mailItem.GetUserProperty<bool>(IsEncryptedPropertyName);
        }

        public static void SetIsEncryptedProperty(this MailItem mailItem, bool isEncrypted)
        {
            mailItem.SetUserProperty(IsEncryptedPropertyName, isEncrypted);
        }

        /// <summary>
        /// The options chosen for this encrypted email, or null when none were stored.
        /// </summary>
        public static ShareOptions GetEncryptedShareOptions(this MailItem mailItem)
        {
            var json = mailItem.GetUserProperty<string>(EncryptedOptionsPropertyName);
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                return ShareOptions.Deserialize(json);
            }
            catch (JsonException ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Stored encrypted email options are unreadable");
                return null;
            }
        }

        public static void SetEncryptedOptionsProperty(this MailItem mailItem, ShareOptions options)
        {
            mailItem.SetUserProperty(EncryptedOptionsPropertyName, options.Serialize());
        }

        /// <summary>
        /// The encrypted email this draft replies to, or null when it is not such a reply.
        /// </summary>
        public static string GetEncryptedReplyUrlProperty(this MailItem mailItem)
        {
            var url = mailItem.GetUserProperty<string>(EncryptedReplyUrlPropertyName);
            return string.IsNullOrEmpty(url) ? null : url;
        }

        public static void SetEncryptedReplyUrlProperty(this MailItem mailItem, string url)
        {
            mailItem.SetUserProperty(EncryptedReplyUrlPropertyName, url);
        }

        public static void RemoveEncryptedProperties(this MailItem mailItem)
        {
            mailItem.RemoveUserProperty(IsEncryptedPropertyName);
            mailItem.RemoveUserProperty(EncryptedOptionsPropertyName);
            mailItem.RemoveUserProperty(EncryptedReplyUrlPropertyName);
        }

        /// <summary>
        /// Moves images carried as data URIs in the HTML into hidden inline attachments of the
        /// item and points the img tags at them by content id, since Outlook does not show data
        /// URIs. The attachments are added at the cursor of the given window, which is kept.
        /// </summary>
        public static string ExtractAndEmbedInlineImages(MailItem mailItem, string html, OutlookWindowType windowType)
        {
            if (mailItem == null) throw new ArgumentNullException(nameof(mailItem));
            if (string.IsNullOrEmpty(html) || !DataUriImage.IsMatch(html)) return html;

            var folder = Path.Combine(Path.GetTempPath(), "Mitero", Guid.NewGuid().ToString("N"));
            var insertionPoint = mailItem.GetInsertionPoint(windowType);
            Attachments attachments = null;
            var index = 0;

            try
            {
                attachments = mailItem.Attachments;
                Directory.CreateDirectory(folder);

                return DataUriImage.Replace(html, match =>
                {
                    Attachment attachment = null;
                    try
                    {
                        var mimeType = match.Groups[1].Value;
                        var extension = mimeType.Substring("image/".Length).Split('+')[0];
                        var contentId = $"image{++index:000}.{extension}@{Guid.NewGuid():N}";
                        var fileName = $"image{index:000}.{extension}";
                        var path = Path.Combine(folder, fileName);
                        File.WriteAllBytes(path, Convert.FromBase64String(match.Groups[2].Value));

                        attachment = attachments.Add(path, OlAttachmentType.olByValue, insertionPoint, fileName);
                        attachment.SetMapiProperty(MapiPropertyTags.Attachment.PR_ATTACH_MIME_TAG_W, mimeType);
                        attachment.SetMapiProperty(MapiPropertyTags.Attachment.PR_ATTACH_CONTENT_ID_W, contentId);
                        attachment.SetMapiProperty(MapiPropertyTags.Attachment.PR_ATTACHMENT_HIDDEN, true);
                        return $"src=\"cid:{contentId}\"";
                    }
                    catch (System.Exception ex) when (ex is FormatException || ex is IOException)
                    {
                        LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to embed an inline image");
                        return match.Value;
                    }
                    finally
                    {
                        ComObjectHelper.Release(attachment);
                    }
                });
            }
            finally
            {
                ComObjectHelper.Release(attachments);
                mailItem.SetInsertionPoint(insertionPoint, windowType);
            }
        }

        /// <summary>
        /// Names of the encrypted email's attachments, one a line; empty when it has none.
        /// </summary>
        public static string GetAttachmentsAsString(EncryptedEmailModel email)
        {
            if (email?.Attachments == null) return string.Empty;

            return string.Join(Environment.NewLine, email.Attachments.Select(a => a.FileName ?? a.Name));
        }

        /// <summary>
        /// Looks the encrypted email up by its link; null when there is none or it cannot be read.
        /// </summary>
        public static async Task<EncryptedEmailModel> GetEncryptedEmailAsync(string encryptedEmailUrl)
        {
            if (string.IsNullOrWhiteSpace(encryptedEmailUrl)) return null;

            try
            {
                var api = ServiceLocator.Current.GetInstance<IInternalShareFileClient>();
                return await api.EncryptedEmails.Get(new Uri(encryptedEmailUrl)).Expand("Message,Attachments").ExecuteAsync().ConfigureAwait(false);
            }
            catch (System.Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to get encrypted email");
                return null;
            }
        }

        /// <summary>
        /// The message body (HTML) of the encrypted email; null when it cannot be downloaded.
        /// </summary>
        public static async Task<string> GetMessageContentAsync(EncryptedEmailModel email)
        {
            if (email?.Message?.url == null) return null;

            try
            {
                var api = ServiceLocator.Current.GetInstance<IInternalShareFileClient>();
                using (var stream = await api.Items.Download(email.Message.url).ExecuteAsync().ConfigureAwait(false))
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }
            catch (System.Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to get encrypted email message");
                return null;
            }
        }

        /// <summary>
        /// Creates the encrypted email, writes the draft's body into the share as the message file
        /// to upload, and replaces the body with the notice linking to it (the link is the share's
        /// temp id until the send is finalised). A send share with the encrypted options is added
        /// to the specification when it has none.
        /// </summary>
        public static async Task<EncryptedEmailModel> PrepareToSendAsync(MailItem mailItem, SendSpecification sendSpec)
        {
            if (mailItem == null) throw new ArgumentNullException(nameof(mailItem));
            if (sendSpec == null) throw new ArgumentNullException(nameof(sendSpec));

            var sendInfo = sendSpec.ShareInfoList.OfType<SendShareInfo>().FirstOrDefault();
            if (sendInfo == null)
            {
                sendInfo = new SendShareInfo(mailItem.GetEncryptedShareOptions() ?? ShareOptions.DefaultForEncryptedEmail);
                sendSpec.ShareInfoList.Add(sendInfo);
            }

            var api = ServiceLocator.Current.GetInstance<IInternalShareFileClient>();
            var eEmail = await api.EncryptedEmails.Create(new EncryptedEmailModel
            {
                Subject = sendSpec.Subject,
                ExpirationDate = sendInfo.Options.Expiration,
                RequireLogin = sendInfo.Options.RequireLogin,
                Recipients = sendSpec.RecipientsToAlias?.AllRecipients ?? new List<string>()
            }).ExecuteAsync().ConfigureAwait(false);

            Directory.CreateDirectory(sendInfo.TempFolderPath);
            var messagePath = Path.Combine(sendInfo.TempFolderPath, MessageFileName);
            var body = mailItem.BodyFormat == OlBodyFormat.olFormatHTML
                ? mailItem.HTMLBody
                : "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(mailItem.Body) + "</pre></body></html>";
            File.WriteAllText(messagePath, body ?? string.Empty, Encoding.UTF8);

            foreach (var old in sendInfo.EEMessageFiles.ToList())
            {
                sendInfo.Files.Remove(old);
            }
            sendInfo.Files.Add(SFFileInfo.NewEncryptedEmailMessage(MessageFileName, new FileInfo(messagePath).Length, messagePath));

            mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
            mailItem.HTMLBody = EncryptedEmailBanner.CreateBanner(sendSpec.Subject, sendInfo);
            sendInfo.Save(mailItem);
            mailItem.Save();

            LoggingHelper.LoggingService.Info($"{LogPrefix} Prepared encrypted email {sendInfo.TempID}");
            return eEmail;
        }
    }
}
