/*
 * Extension methods over Outlook MailItem objects that read and write message bodies, recipients,
 * attachments, user properties and named MAPI transport headers, and that keep share metadata
 * consistent with the message. Share records are loaded from the item and filtered to the current
 * plugin instance or user. Their temp IDs are compared with the body to detect removed banners or
 * stray links. Outgoing messages get message-class and URI headers, and SetMessageClassFromHeaders
 * turns those headers back into the item's MessageClass on the receiving side. COM objects
 * obtained here are released through ComObjectHelper in finally blocks, and one static flag
 * persists across calls to vary the unresolved-recipient error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Services;
using Mitero.Services.Banner;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using ShareFile.Api.Client.Models;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using Selection = Microsoft.Office.Interop.Word.Selection;
using Task = System.Threading.Tasks.Task;
using Range = Microsoft.Office.Interop.Word.Range;

namespace Mitero.Mail
{
    /// <summary>
    /// Apart from showAdditionalEmailAddressError, the class holds only constants and regular
    /// expressions, so calls share no other state.
    /// </summary>
    public static class MailItemExtensions
    {
        private static readonly string LogPrefix = "[MailItemExtensions]";

        private const string ShareUrlPattern = "[\"<]https://[^/]+?\\.sharefile(?:gov)?(?:dev|test|staging)?\\.[^/]+?" +
                                    "/da?(?:\\/|-)[a-zA-Z0-9-]+?[\">]";

        // Image regular expression patterns
        private static readonly Regex EmbeddedImage = new Regex(@"^image\d\d\d*\.(jpg|jpeg|gif|png|bmp)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// EmbeddedImage needs "image" plus at least two digits with the whole name anchored, so
        /// "image001.png" matches but "image1.png" and "my_image001.png" do not. WrdImage is
        /// unanchored and only accepts ".jpg", so it matches "~WRD0001.jpg" anywhere in the name,
        /// ignoring case.
        /// </summary>
        private static readonly Regex WrdImage = new Regex(@"(?i)~wrd\d\d\d*\.jpg", RegexOptions.IgnoreCase);

        // Use RegexOptions.Singleline + RegexOptions.Compiled to speed up regex processing.
        private static readonly Regex ShareUrlRegex = new Regex(ShareUrlPattern,RegexOptions.Singleline | RegexOptions.Compiled);

        // Message Class ID strings
        private const string ShareMessageClass = "IPM.Note.ShareFile.Share";
        /// <summary>
        /// SendShareMessageClass appears only as an accepted header value in
        /// SetMessageClassFromHeaders, which rewrites it to ShareMessageClass.
        /// </summary>
        private const string SendShareMessageClass = "IPM.Note.ShareFile.Share.Send";
        private const string EncryptedEmailMessageClass = "IPM.Note.ShareFile.Email.Encrypted";

        //Transport header keys
        private const string HeaderKeyMessageClass = "X-SF-MessageClass";
        /// <summary>
        /// Header tags are stored as named string properties by SetTransportHeaderString.
        /// X-SF-MessageClass carries one of the message-class constants, and X-SF-Uri carries the
        /// share or encrypted-email link.
        /// </summary>
        private const string HeaderKeyUri = "X-SF-Uri";

        /// <summary>
        /// User property name holding the bool flag that the ReOpeningAsNonModal methods set, read
        /// and delete.
        /// </summary>
        private const string ReOpeningPropertyName = "ShareFileReOpeningAsNonModal";
        /// <summary>
        /// Marks inspector creation as handled once written with the value "1"; HasModalInspector
        /// only tests whether it is absent.
        /// </summary>
        private const string HeaderInspectorCreationHandled = "X-SF-InspectorHandled";

        /// <summary>
        /// Process-wide flag, false until the first unresolved-recipient failure. From then on,
        /// every later unresolved-recipient message gets the extra RecipientUnresolvedAddressError3
        /// paragraph, and nothing in this class resets it.
        /// </summary>
        private static bool showAdditionalEmailAddressError = false;

        #region MailItem Extension Methods

        /// <summary>
        ///     This method gets the entire body of the MailItem,
        ///     which may be either plain text or HTML.
        /// </summary>
        public static string GetMailBody(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Plain-text items expose Body; any other format, rich text included, is read through
            // HTMLBody.
            return item.BodyFormat == OlBodyFormat.olFormatPlain ? item.Body : item.HTMLBody;
        }

        public static void SetMailBody(this MailItem item, string body)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Mirrors GetMailBody so that a body read, changed and written back goes to the same
            // property; the value is passed through unchanged, including null.
            if (item.BodyFormat == OlBodyFormat.olFormatPlain)
            {
                item.Body = body;
            }
            else
            {
                item.HTMLBody = body;
            }
        }

        /// <summary>
        ///     This method gets an IEnumerable of recipients
        ///     for the mail item.
        /// </summary>
        public static IEnumerable<Recipient> GetRecipients(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The null check lives in this non-iterator wrapper so the exception is thrown at call
            // time. Inside an iterator method it would be deferred until the first MoveNext.
            return item.GetRecipientsIterator();
        }

        /// <summary>
        /// Lazy iterator over the 1-based Recipients collection. Each yielded Recipient is released
        /// as soon as the caller asks for the next one, so a consumer must finish with a recipient
        /// before advancing and must not keep it afterwards.
        /// </summary>
        private static IEnumerable<Recipient> GetRecipientsIterator(this MailItem item)
        {
            Recipients recipients = null;
            Recipient rec = null;
            try
            {
                recipients = item.Recipients;
                if (recipients == null)
                {
                    yield break;
                }

                // Count is re-read on every pass, so changes made to the collection while
                // iterating alter the range.
                for (var i = 1; i <= recipients.Count; i++)
                {
                    rec = recipients[i];
                    yield return rec;
                    ComObjectHelper.Release(rec);
                }

                // Clearing rec after the loop keeps the finally block from releasing the last
                // recipient a second time. If the caller stops early or an exception occurs, rec
                // still holds the current recipient, and finally releases it along with the
                // collection.
                rec = null;
            }
            finally
            {
                ComObjectHelper.Release(recipients, rec);
            }
        }

        /// <summary>
        ///     This method returns a dictionary of the recipient
        ///     email addresses and corresponding type (To, CC, or BCC).
        /// </summary>
        public static RecipientsByType GetRecipientEmails(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Addresses are collected in recipient order. Failures are gathered rather than thrown
            // at once, so one exception can list every bad recipient.
            var recipientsByType = new RecipientsByType();

            var mailingListErrors = new List<string>();
            var unresolvedRecipientErrors = new List<string>();

            // NOTE: we need to loop through the recipients in order!

            // Loop through recipients, resolving email addresses.
            foreach (var recipient in item.GetRecipients())
            {
                // Null recipients are skipped and produce no entry.
                if (recipient == null)
                {
                    // This might have crashed on the next line if the recipient was blank.
                    continue;
                }

                // GetSmtpAddress failures are sorted by kind into the two lists. Any other error
                // is logged and that recipient is left out of the result without failing the call.
                try
                {
                    recipientsByType.Add(
                        recipient.GetSmtpAddress(),
                        recipient.Type);
                }
                catch (RecipientMailingListException ex)
                {
                    mailingListErrors.Add(ex.Message);
                }
                catch (EmailMappingException ex)
                {
                    unresolvedRecipientErrors.Add(ex.Message);
                }
                catch (Exception ex)
                {
                    LoggingHelper.LoggingService.Error(ex, "Error getting recipient email addresses");
                }
            }

            // Mailing-list problems take precedence: when both lists are non-empty, only this
            // exception is thrown and the unresolved-address list is dropped. The message is the
            // first localized line, a blank line, one tab-indented entry per failing recipient, a
            // blank line and the closing line.
            if (mailingListErrors.Count > 0)
            {
                var mailingListError = new StringBuilder();
                mailingListError.AppendLine(Localized.RecipientMailingListError1)
                    .AppendLine();

                mailingListErrors.ForEach(s =>
                {
                    mailingListError.AppendLine("\t" + s);
                });

                mailingListError.AppendLine()
                    .AppendLine(Localized.RecipientMailingListError2);

                throw new RecipientMailingListException(mailingListError.ToString());
            }

            if (unresolvedRecipientErrors.Count > 0)
            {
                var unresolvedRecipientError = new StringBuilder();

                unresolvedRecipientError.AppendLine(Localized.RecipientUnresolvedAddressError1)
                    .AppendLine();

                unresolvedRecipientErrors.ForEach(s =>
                {
                    unresolvedRecipientError.AppendLine("\t" + s);
                });

                unresolvedRecipientError.AppendLine()
                    .AppendLine(Localized.RecipientUnresolvedAddressError2);

                // The flag is checked before it is set, so the extra paragraph appears only from
                // the second unresolved-address failure in the process onward.
                if (showAdditionalEmailAddressError)
                {
                    unresolvedRecipientError.AppendLine().AppendLine(Localized.RecipientUnresolvedAddressError3);
                }

                showAdditionalEmailAddressError = true;

                throw new EmailMappingException(unresolvedRecipientError.ToString());
            }

            return recipientsByType;
        }

        public static IEnumerable<Attachment> GetValidAttachments(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Same split as GetRecipients: arguments are validated here, and enumeration happens
            // lazily in the iterator.
            return item.GetValidAttachmentsIterator();
        }

        /// <summary>
        ///     This method returns an IEnumerable of valid attachments
        ///     contained in the MailItem. Embedded images do not count
        ///     as valid attachments.
        /// </summary>
        private static IEnumerable<Attachment> GetValidAttachmentsIterator(this MailItem item)
        {
            Attachments atts = null;
            Attachment att = null;

            try
            {
                // NOTE: Some misbehaved programs have been known to return null here
                // which causes an exception.  Lets check for nulls.
                atts = item.Attachments;
                if (atts == null)
                {
                    yield break;
                }

                // Loop over the 1-based collection. Embedded images are released without being
                // yielded, and yielded attachments are released when the caller advances.
                // Consumers must read what they need, such as Size, before moving on.
                for (var i = 1; i <= atts.Count; i++)
                {
                    att = atts[i];

                    if (!item.IsEmbeddedImage(att))
                    {
                        yield return att;
                    }

                    ComObjectHelper.Release(att);
                }

                // As in GetRecipientsIterator, nulling att prevents a second release in finally
                // while still covering an early exit.
                att = null;
            }
            finally
            {
                ComObjectHelper.Release(atts, att);
            }
        }

        /// <summary>
        ///     This method counts the attachments contained in the Mail Item object.
        ///     Embedded images do not count as valid attachments.
        /// </summary>
        public static int ValidAttachmentCount(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Count enumerates the whole iterator, so IsEmbeddedImage runs, and may read the body,
            // once per attachment.
            return item.GetValidAttachments().Count();
        }

        /// <summary>
        ///     This method sums the file sizes of all attachments.
        /// </summary>
        public static long SumAttachmentSizes(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // The total is accumulated in a long; an item with no valid attachments yields 0.
            var totalFileSize = 0L;

            foreach (var att in item.GetValidAttachments())
            {
                // Calculate the size of the payload.
                totalFileSize += att.Size;
            }

            return totalFileSize;
        }

        /// <summary>
        ///     This identifies whether an Attachment is an inline image.
        /// </summary>
        public static bool IsEmbeddedImage(this MailItem item, Attachment att)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (att == null)
            {
                throw new ArgumentNullException(nameof(att));
            }

            try
            {
                // The checks run in this order and the first hit decides. In rich-text items,
                // embedded-item and OLE attachments are treated as inline without further tests.
                if (item.BodyFormat == OlBodyFormat.olFormatRichText)
                {
                    if ((att.Type == OlAttachmentType.olEmbeddeditem) ||
                        (att.Type == OlAttachmentType.olOLE))
                    {
                        // We don't have the information we need to properly detect inline attachments, so assume this is one...
                        return true;
                    }
                }

                // It's possible for an attachment to have an empty name, if this is the case, just treat it as an embedded image.
                var fileName = att.GetFileName();

                if (string.IsNullOrEmpty(fileName))
                {
                    return true;
                }

                if (WrdImage.IsMatch(fileName))
                {
                    return true;
                }

                // Names equal to the localized AttachmentsTxt or AttachmentsHtml strings, ignoring
                // case, also count as embedded and are excluded from the valid list.
                if (fileName.Equals(Localized.AttachmentsTxt, StringComparison.OrdinalIgnoreCase) ||
                    fileName.Equals(Localized.AttachmentsHtml, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                var body = item.GetMailBody();
                // With no body, nothing can reference the file, so it counts as a real attachment.
                if (string.IsNullOrEmpty(body))
                {
                    return false;
                }

                // A src="cid: reference followed by the name marks it inline. The test is
                // case-sensitive and matches a prefix, so a body with "cid:pic.png@01" also
                // matches an attachment named pic.png.
                if (body.Contains("src=\"cid:" + fileName))
                {
                    return true;
                }

                // The name pattern is checked only after the cid test, so names like image001.png
                // count as inline even when the body never refers to them.
                if (EmbeddedImage.IsMatch(fileName))
                {
                    return true;
                }

                // Last resort: find "/name" in the body, and accept it as inline only if the
                // nearest case-insensitive "img" before it lies after the nearest '>' before it,
                // meaning the path sits inside an open img tag. For the body <img
                // src="files/pic.png"> and the name pic.png, pos is 15, "img" is at 1 and no '>'
                // precedes it (-1), so 1 > -1 gives true. In <a href="x/pic.png"> no "img" is
                // found (-1), so the result is false.
                var pos = body.IndexOf("/" + fileName, StringComparison.Ordinal);
                return pos != -1 &&
                       body.LastIndexOf("img", pos, StringComparison.CurrentCultureIgnoreCase) > body.LastIndexOf('>', pos);
            }
            catch
            {
                // Any COM or string failure classifies the attachment as embedded. It is then left
                // out of counts, sizes and the valid list instead of breaking enumeration.
                return true;
            }
        }

        public static List<string> GetTempIDs(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Order follows GetShareInfoList: the send share first, then request shares, then
            // workflows, each already filtered by user.
            return item.GetShareInfoList().Select(i => i.TempID).ToList();
        }

        /// <summary>
        /// Get IEnumerable of all ShareInfoBase derived objects stored in the Plugin Compatible Format portion (telemetry header)
        /// of a message.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>Concrete ShareInfoBase derived objects</returns>
        public static IEnumerable<ShareInfoBase> GetShareInfoList(this MailItem item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));

            // Builds a list, so callers may enumerate the result repeatedly. Each of the three
            // loaders applies its default consistency check.
            var result = new List<ShareInfoBase>();
            var sendShareInfo = item.GetSendShareInfo();
            if (sendShareInfo != null) result.Add(sendShareInfo);

            result.AddRange(item.GetRequestShareInfoList());
            result.AddRange(item.GetWorkflowInfoList());
            return result;
        }

        public static SendShareInfo GetSendShareInfo(this MailItem item, bool skipUserConsistencyCheck=false)
        {
            if (item == null)
            {
                return null;
            }

            // Load may return null. A record is kept only when skipUserConsistencyCheck is set,
            // its TempID contains this plugin instance's ID, or its SendingUser is the signed-in
            // user. Otherwise null is returned, as if the item had no record.
            var sendShareInfo = SendShareInfo.Load(item);
            var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();

            if (sendShareInfo != null)
            {
                // Ensure ShareInfo isn't from another user - other user may have already created a share link
                if (skipUserConsistencyCheck || sendShareInfo.TempID.Contains(settingsProvider.PluginSettings.InstanceID) ||
                    sendShareInfo.SendingUser == settingsProvider.ShareFileSettings.User.Id)
                {
                    return sendShareInfo;
                }
            }

            return null;
        }

        public static List<WorkflowInfo> GetWorkflowInfoList(this MailItem item, bool skipUserConsistencyCheck=false)
        {
            if (item == null)
            {
                return new List<WorkflowInfo>();
            }

            // Same filter as GetSendShareInfo, applied per entry. Null entries are dropped, and a
            // null item gives an empty list rather than an exception.
            var iwfInfoList = WorkflowInfo.Load(item);
            var filtered = new List<WorkflowInfo>();

            foreach (var shareInfo in iwfInfoList)
            {
                var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
                if (shareInfo != null)
                {
                    // For now clean out any ShareInfo objects from other users since these
                    // messages are likely old and no longer share-enabled and they might 
                    // accidentally expose data from other users.
                    //
                    // NOTE: This will prevent them from updating the share if the sending files
                    // later, but that is false in 99.99% of the cases anyways.
                    if (skipUserConsistencyCheck || shareInfo.TempID.Contains(settingsProvider.PluginSettings.InstanceID) ||
                        shareInfo.SendingUser == settingsProvider.ShareFileSettings.User.Id)
                    {
                        filtered.Add(shareInfo);
                    }
                }
            }

            return filtered;
        }

        public static List<RequestShareInfo> GetRequestShareInfoList(this MailItem item, bool skipUserConsistencyCheck=false)
        {
            if (item == null)
            {
                return new List<RequestShareInfo>();
            }

            // Same per-entry filtering as GetWorkflowInfoList, applied to request-share records.
            var reqInfoList = RequestShareInfo.Load(item);
            var filtered = new List<RequestShareInfo>();

            foreach (var shareInfo in reqInfoList)
            {
                var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
                if (shareInfo != null)
                {
                    // For now clean out any ShareInfo objects from other users since these
                    // messages are likely old and no longer share-enabled and they might 
                    // accidentally expose data from other users.
                    //
                    // NOTE: This will prevent them from updating the share if the sending files
                    // later, but that is false in 99.99% of the cases anyways.
                    if (skipUserConsistencyCheck || shareInfo.TempID.Contains(settingsProvider.PluginSettings.InstanceID) ||
                        shareInfo.SendingUser == settingsProvider.ShareFileSettings.User.Id)
                    {
                        filtered.Add(shareInfo);
                    }
                }
            }

            return filtered;
        }

        public static void RemoveAttachments(this MailItem item, List<int> attachmentIndexes)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // A null or empty index list is a no-op.
            if (attachmentIndexes == null || attachmentIndexes.Count == 0)
            {
                return;
            }

            Attachments atts = null;

            try
            {
                atts = item.Attachments;

                // start removing from the back
                attachmentIndexes.Sort();
                // Sorting then reversing puts the caller's own list into descending order, in
                // place. Removing the highest index first keeps lower indexes pointing at the same
                // attachments. For [1, 3], removing 3 then 1 works, whereas removing 1 first would
                // shift the old third attachment to position 2. Indexes are 1-based as in the
                // Attachments collection, and a duplicated index is removed once per occurrence.
                attachmentIndexes.Reverse();

                foreach (var i in attachmentIndexes)
                {
                    // Each removal fails independently and is logged, so one bad index does not
                    // stop the rest.
                    try
                    {
                        atts.Remove(i);
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LoggingService.Error(ex, "Unable to remove attachment");
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, "RemoveAttachments error");
            }
            finally
            {
                ComObjectHelper.Release(atts);
            }
        }

        /// <summary>
        /// Set custom user property of MailItem.
        /// </summary>
        /// <typeparam name="T">Type of value. Must be bool, string, or int</typeparam>
        /// <param name="item">MailItem</param>
        /// <param name="name">Name of property to store in</param>
        /// <param name="value">Value to store</param>
        public static void SetUserProperty<T>(this MailItem item, string name, T value)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(@"String is null or empty", nameof(name));
            }

            // Only string, bool and int map to an Outlook user-property type. Any other T is
            // logged and nothing is written.
            OlUserPropertyType userPropType;
            if (typeof(T) == typeof(string))
            {
                userPropType = OlUserPropertyType.olText;
            }
            else if (typeof(T) == typeof(bool))
            {
                userPropType = OlUserPropertyType.olYesNo;
            }
            else if (typeof(T) == typeof(int))
            {
                userPropType = OlUserPropertyType.olInteger;
            }
            else
            {
                LoggingHelper.LoggingService.Error($@"{LogPrefix} Attempt to set user property of unsupported type: {typeof(T)}");
                return;
            }

            UserProperties userProps = null;
            UserProperty prop = null;

            try
            {
                userProps = item.UserProperties;
                if (userProps != null)
                {
                    // An existing property of that name is reused; otherwise one is added, with
                    // false keeping it out of the folder's fields.
                    prop = userProps.Find(name);
                    if (prop == null)
                    {
                        prop = userProps.Add(name, userPropType, false);
                    }

                    // At this point T is string, bool or int, and the value is boxed into the COM
                    // Value.
                    prop.Value = value;

                    // This code suppresses printing of the user property in email header when printing from Outlook.
                    try
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        var asType = prop.GetType();

                        // Get dislike level
                        var dislikeLvl = Convert.ToInt64(asType.InvokeMember(@"[DispID=107]", 
                            BindingFlags.GetProperty, null, 
                            prop,null));

                        // Remove print flag
                        dislikeLvl &= ~4;

                        // The value read through dispatch ID 107 is handled as a bit set. Clearing
                        // bit value 4 turns 7 into 3 and leaves 3 unchanged, and the result is
                        // written back through the same ID by a late-bound InvokeMember. A failure
                        // here only logs a warning, because Value has already been assigned.
                        object[] setDislikeArgs = {dislikeLvl};

                        // Set dislike level without print flag
                        asType.InvokeMember(@"[DispID=107]", 
                            BindingFlags.SetProperty, null,
                            prop, setDislikeArgs);
                    }
                    catch (Exception ex)
                    {
                        LoggingHelper.LoggingService.Warn(ex, $@"{LogPrefix} Unable to set flag to suppress printing of user property.");
                    }
                }
            }
            finally
            {
                // The collection and the found or added property are released on every path,
                // including an exception from Find or Add.
                ComObjectHelper.Release(userProps, prop);
            }
        }

        /// <summary>
        /// Get value of custom user property from name.
        /// </summary>
        /// <typeparam name="T">Type of value. Must be bool, string, or int</typeparam>
        /// <param name="item">MailItem</param>
        /// <param name="name">Name of property user property</param>
        /// <returns>Returns value of user property (of type T) or null if it doesn't exist</returns>
        public static T GetUserProperty<T>(this MailItem item, string name)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(@"String is null or empty", nameof(name));
            }

            // A missing collection or property yields default(T): null for string, false for bool,
            // 0 for int.
            var value = default(T);
            UserProperties userProps = null;
            UserProperty prop = null;

            try
            {
                userProps = item.UserProperties;
                if (userProps != null)
                {
                    prop = userProps.Find(name);
                    if (prop != null)
                    {
                        // Direct cast from object: the stored value must be exactly T, or an
                        // InvalidCastException reaches the caller after the finally releases the
                        // COM objects.
                        value = (T)prop.Value;
                    }
                }
            }
            finally
            {
                ComObjectHelper.Release(userProps, prop);
            }

            return value;
        }

        public static void RemoveUserProperty(this MailItem item, string name)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException(@"String is null or empty", nameof(name));
            }

            UserProperties userProps = null;
            UserProperty prop = null;

            try
            {
                userProps = item.UserProperties;
                if (userProps != null)
                {
                    // Removing a property that does not exist does nothing.
                    prop = userProps.Find(name);
                    // ReSharper disable once PossibleNullReferenceException
                    prop?.Delete();
                }
            }
            finally
            {
                ComObjectHelper.Release(userProps, prop);
            }
        }

        public static bool ContainsTempIDs(this MailItem item, IEnumerable<string> ids)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (ids == null)
            {
                throw new ArgumentNullException(nameof(ids));
            }

            // An empty id list is rejected outright.
            if (!ids.Any())
            {
                throw new ArgumentException(@"List is empty", nameof(ids));
            }

            // Returns true only if every share record on the item has its TempID in ids. ids may
            // hold extra values, and an item with no share records returns true. For records with
            // TempIDs A and B, ids {A, B, C} gives true and ids {A} gives false.
            var bodyShareInfo = item.GetShareInfoList();

            foreach (var info in bodyShareInfo)
            {
                if (!ids.Contains(info.TempID))
                {
                    return false;
                }
            }

            return true;
        }

        public static void FinalizeShareID(this MailItem item, ShareInfoBase info)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Only validates arguments; the record's ReplaceTempId does the work against this
            // item.
            info.ReplaceTempId(item);
        }

        /// <summary>
        ///  Determine where to insert additional text (the share banner) into the mailbody.
        ///  Note this only works correctly in the currently open inline reply window.
        /// </summary>
        /// <param name="item">MailItem</param>
        /// <param name="windowType">indicates explorer, inspector, or new</param>
        /// <returns>insertion point</returns>
        public static int GetInsertionPoint(this MailItem item, OutlookWindowType windowType)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Explorer currentExplorer = null;
            Inspector inspector = null;
            Document doc = null;
            Selection currentSelection = null;
            Microsoft.Office.Interop.Word.Application wordApp = null;

            try
            {
                // In an explorer, only an active inline response has a Word editor; without one,
                // doc stays null and the result is 1. Any other window type uses the item's own
                // inspector editor.
                if (windowType == OutlookWindowType.Explorer)
                {
                    currentExplorer = ServiceLocator.Current.GetInstance<Microsoft.Office.Interop.Outlook.Application>().ActiveExplorer();

                    // How to get editor if inline response open.
                    if (currentExplorer != null && currentExplorer.HasActiveInlineResponse())
                    {
                        doc = currentExplorer.ActiveInlineResponseWordEditor();
                    }
                }
                else
                {
                    inspector = item.GetInspector;
                    doc = inspector?.WordEditor as Document;
                }

                wordApp = doc?.Application;
                currentSelection = wordApp?.Selection;

                // The selection's End is incremented by one, and SetInsertionPoint subtracts it
                // again: a selection ending at 42 returns 43, and passing 43 back sets Start to
                // 42. 1 is also the fallback when no editor or selection exists or an error
                // occurs.
                return currentSelection != null ? currentSelection.End + 1 : 1;
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, "Error getting document insertion point");
            }
            finally
            {
                // All five COM references are released, including the Word application reached
                // through the document.
                ComObjectHelper.Release(currentExplorer, inspector, doc, wordApp, currentSelection);
            }

            return 1;
        }

        public static void SetInsertionPoint(this MailItem item, int insertionPoint, OutlookWindowType windowType)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            Explorer currentExplorer = null;
            Inspector inspector = null;
            Document doc = null;
            Microsoft.Office.Interop.Word.Application wordApp = null;
            Selection currentSelection = null;

            try
            {
                if (windowType == OutlookWindowType.Explorer)
                {
                    currentExplorer = ServiceLocator.Current.GetInstance<Application>().ActiveExplorer();

                    // How to get editor if inline response open.
                    if (currentExplorer != null && currentExplorer.HasActiveInlineResponse())
                    {
                        doc = currentExplorer.ActiveInlineResponseWordEditor();
                    }
                }
                else
                {
                    inspector = item.GetInspector;
                    doc = inspector?.WordEditor as Document;
                }

                wordApp = doc?.Application;
                currentSelection = wordApp?.Selection;

                // Only Start moves. With no editor or selection the call does nothing, and errors
                // are logged, not thrown.
                if (currentSelection != null)
                {
                    // Range start starts at 0 while Range end starts at 1, so one is subtracted.
                    currentSelection.Start = insertionPoint - 1;
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, "Error setting document insertion point");
            }
            finally
            {
                ComObjectHelper.Release(currentExplorer, inspector, doc, wordApp, currentSelection);
            }
        }

        /// <summary>
        /// Gets a header value of the specified key
        /// </summary>
        /// <param name="item">MailItem object</param>
        /// <param name="key">Key of the header to look for</param>
        /// <returns>Value of the header - if there isn't one or anything goes wrong, returns null</returns>
        public static string GetHeaderValue(this MailItem item, string key)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException(@"String null or empty", nameof(key));
            }

            // Any failure reading the property is logged at debug level and reported as null, so
            // callers cannot tell an error from an absent header.
            try
            {
                return item.GetTransportHeaderString(key);
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Debug(ex, $@"{LogPrefix} Unable to get message transport header string: {key}");
            }

            return null;
        }

        public static string GetEncryptedEmailUrl(this MailItem mailItem)
        {
            string eeUrl = null;

            // The item qualifies through its MessageClass or through the X-SF-MessageClass header,
            // for items whose class has not been updated. A null item makes both tests false and
            // the result null.
            if ((mailItem?.MessageClass == EncryptedEmailMessageClass) ||
                (mailItem?.GetHeaderValue(HeaderKeyMessageClass) == EncryptedEmailMessageClass))
            {
                eeUrl = mailItem?.GetTransportHeaderString(HeaderKeyUri);
            }

            // Even a URL taken from the header is returned only if it passes the subdomain check;
            // otherwise the result is null.
            return !EeUrlHasValidSubdomain(eeUrl) ? null : eeUrl;
        }

        /// <summary>
        /// Validates the EE Url to ensure that the correct subdomain is actually inside the link
        /// Prevents the hijacking of the URL in-transit or via send again to lead to a subdomain that is not associated with the recipient.
        /// </summary>
        /// <param name="url">EE Url</param>
        /// <returns></returns>
        private static bool EeUrlHasValidSubdomain(string url)
        {
            var settings = ServiceLocator.Current.GetInstance<ISettingsProvider>();
            return !string.IsNullOrWhiteSpace(url) &&
                   Uri.TryCreate(url, UriKind.Absolute, out var uri) &&
                   uri.Scheme == Uri.UriSchemeHttps &&
                   settings.ShareFileSettings.Account.Subdomains.Any(s => 
                       new[] { settings.AuthSettings.Token?.ApplicationControlPlane, settings.AuthSettings.Token?.ApiControlPlane }
                           .Any(cp => string.Equals(uri.Authority, $"{s}.{cp}", StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        ///     This method gets the share URL of the MailItem.
        /// </summary>
        public static string GetShareUrl(this MailItem mailItem)
        {
            string shareUrl = null;

            // Header-based messages return the X-SF-Uri value as stored. Only when neither the
            // class nor the header matches does it fall back to scanning the body.
            if ((mailItem?.MessageClass == ShareMessageClass) ||
                (mailItem?.GetHeaderValue(HeaderKeyMessageClass) == ShareMessageClass))
            {
                //PCF present and MessageClass set or transport header
                shareUrl = mailItem?.GetTransportHeaderString(HeaderKeyUri);
            }
            else
            {
                //Legacy
                var mailBody = mailItem?.GetMailBody() ?? string.Empty;
                // Only the first match is used. The quote or angle bracket captured at each end by
                // the pattern is trimmed off.
                var matchUrl = ShareUrlRegex.Match(mailBody);
                if (matchUrl.Success)
                {
                    shareUrl = matchUrl.Value.Trim('\"', '<', '>');
                }
            }

            return shareUrl;
        }

        public static void SetMessageClassAndTransportHeaders(this MailItem item, bool isEncrypted, IEnumerable<ShareInfoBase> shareInfoList)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (shareInfoList == null)
            {
                throw new ArgumentNullException(nameof(shareInfoList));
            }

            try
            {
                // The predicate guarantees the cast succeeds; with no send-share record the result
                // is null.
                var sendShareInfo = (SendShareInfo)shareInfoList.FirstOrDefault(s => s is SendShareInfo);

                if (isEncrypted)
                {
                    // Encrypted messages always get the encrypted class header, plus the record's
                    // URL when a record exists. Plain messages get headers only when a send-share
                    // record exists, and then carry ApiUri instead of URL. The item's own
                    // MessageClass is not touched here; SetMessageClassFromHeaders sets it from
                    // these headers.
                    item.SetTransportHeaderString(HeaderKeyMessageClass, EncryptedEmailMessageClass);

                    if (sendShareInfo != null)
                    {
                        item.SetTransportHeaderString(HeaderKeyUri, sendShareInfo.URL);
                    }
                }
                else
                {
                    //Only record Transport Headers for Share meta-data.
                    if (sendShareInfo != null)
                    {
                        //Use apiUri so recipients know they can open the message to easily create a copy
                        item.SetTransportHeaderString(HeaderKeyMessageClass, ShareMessageClass);
                        item.SetTransportHeaderString(HeaderKeyUri, sendShareInfo.ApiUri);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged, not rethrown; a failure after the first header leaves only
                // that header written.
                LoggingHelper.LoggingService.Error(ex, "Error - Unable to set MailItem message class");
            }
        }

        public static void SetTransportHeaderString(this MailItem item, string tag, string value)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentException(@"String null or empty", nameof(tag));
            }

            //String header
            var propName = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{tag}";
            // The tag becomes a named string property in the MAPI internet-headers property set
            // identified by the GUID above. GetTransportHeaderString builds the identical name to
            // read it back.
            MapiProperties.SetMapiProperty(item, propName, value);
        }

        public static string GetTransportHeaderString(this MailItem item, string tag)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentException(@"String null or empty", nameof(tag));
            }

            //String header
            var propName = $"http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{tag}";
            // A value that is not a string comes back as null because of the as cast.
            return MapiProperties.GetMapiProperty(item, propName) as string;
        }

        public static void SetMessageClassFromHeaders(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // Check transport headers and ensure MessageClass is properly set
            var messageClass = item.GetHeaderValue(HeaderKeyMessageClass);

            // Header may or may not be set
            if (string.IsNullOrEmpty(messageClass))
            {
                return;
            }

            // The encrypted class is applied only when the account enables encrypted email for the
            // plugin; an unset preference counts as disabled.
            if (messageClass == EncryptedEmailMessageClass)
            {
                var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
                if (!settingsProvider.ShareFileSettings.Account.Preferences.EnableEncryptedEmailForOutlookPlugin.GetValueOrDefault())
                {
                    //EE not enabled for this account so ignore the header.
                    return;
                }

                // Returning early skips the Save when the class already matches, so repeated calls
                // on an updated item write nothing.
                if (item.MessageClass == EncryptedEmailMessageClass)
                {
                    //Already correctly set, no need to do additional processing.
                    return;
                }

                //Set MessageClass and save to set properties on mailItem.
                item.MessageClass = EncryptedEmailMessageClass;
                // Save persists the new class on the item.
                item.Save();
            }
            else if (messageClass.Equals(ShareMessageClass, StringComparison.OrdinalIgnoreCase) ||
                     messageClass.Equals(SendShareMessageClass, StringComparison.OrdinalIgnoreCase))
            {
                // Share and send-share header values, compared ignoring case, both become
                // ShareMessageClass, while the encrypted comparison above is exact.
                if (item.MessageClass == ShareMessageClass)
                {
                    //Already correctly set, no need to do additional processing.
                    return;
                }

                //Set MessageClass and save to set properties on mailItem.
                item.MessageClass = ShareMessageClass;
                item.Save();
            }
        }

        public static bool HasShareFileMessageHeaders(this MailItem item)
        {
            if (item == null)
            {
                return false;
            }

            // Check transport headers and return true if one is present
            var messageClass = item.GetHeaderValue(HeaderKeyMessageClass);

            // Header may or may not be set
            if (string.IsNullOrEmpty(messageClass))
            {
                return false;
            }

            // Exact, case-sensitive comparison that does not accept SendShareMessageClass. A
            // header holding the send-share class returns false here even though
            // SetMessageClassFromHeaders acts on it.
            return messageClass == EncryptedEmailMessageClass || messageClass == ShareMessageClass;
        }

        public static bool ContainsInvalidTempLink(this MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            try
            {
                // Temp IDs found in the body by RegexTempID are de-duplicated, and any one not
                // owned by a filtered share record makes the result true. Records from other users
                // are filtered out by GetShareInfoList, so their IDs count as invalid here.
                var validIds = item.GetShareInfoList().Select(s => s.TempID);
                var bodyTempIds = ShareInfoBase.RegexTempID.Matches(item.GetMailBody()).Cast<Match>().Select(m => m.Value).Distinct();
                var invalidTempIds = bodyTempIds.Where(i => !validIds.Contains(i));
                return invalidTempIds.Any();
            }
            catch
            {
            }

            // Any exception, such as a null body reaching Matches, yields false.
            return false;
        }

        public static bool HasBannerBeenRemoved(this MailItem item, string tempId)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (string.IsNullOrWhiteSpace(tempId))
            {
                throw new ArgumentException(@"string is null or empty", nameof(tempId));
            }

            try
            {
                var body = item.GetMailBody();
                var bannerService = ServiceLocator.Current.GetInstance<IBannerService>();

                // Removal is reported only when the temp ID is missing from the body and no banner
                // insertion is running, so a body read mid-insertion is not taken as a removal.
                if (!body.Contains(tempId) && !bannerService.BannerInsertionInProgress)
                {
                    LoggingHelper.LoggingService.Info($@"Detected that share banner was removed. tempID={tempId}");
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Errors, including a null body, are logged and yield false.
                LoggingHelper.LoggingService.Error(ex, "Error finding TempID in message body");
            }

            return false;
        }

        public static SendShareInfo LoadSendShareInfoFromShellMessage(this MailItem mailItem)
        {
            Recipients recipients = null;
            Recipient rec = null;

            // The local function shares recipients and rec with the enclosing method. If Add or
            // setting Type throws, the finally block still releases that recipient, and resetting
            // rec after each normal release prevents a second release.
            void AddRecipients(List<string> addresses, OlMailRecipientType recipientType)
            {
                foreach (var address in addresses)
                {
                    rec = recipients.Add(address);
                    rec.Type = (int)recipientType;
                    ComObjectHelper.Release(rec);
                    rec = null;
                }
            }

            try
            {
                // A null shell message leaves the item unchanged and returns null.
                var shellMessage = SFShellMessage.TryGetShellMessage();

                if (shellMessage == null)
                {
                    // not a shell message, proceed as regular mail item
                    return null;
                }

                // When the share record lists no files but the shell message has local paths,
                // those paths are added before the record is saved onto the item.
                if (!shellMessage.Info.Files.Any() && shellMessage.LocalFilePaths.Any())
                {
                    shellMessage.Info.AddLocalFiles(shellMessage.LocalFilePaths);
                }

                shellMessage.Info.Save(mailItem);

                mailItem.Subject = shellMessage.Subject;
                // The shell body is put in front of the existing body; a leading '<' alone selects
                // HTMLBody over Body.
                if (shellMessage.Body.StartsWith("<"))
                {
                    // this is HTML
                    mailItem.HTMLBody = shellMessage.Body + mailItem.HTMLBody;
                }
                else
                {
                    mailItem.Body = shellMessage.Body + mailItem.Body;
                }

                recipients = mailItem.Recipients;
                AddRecipients(shellMessage.ToRecipients, OlMailRecipientType.olTo);
                AddRecipients(shellMessage.CcRecipients, OlMailRecipientType.olCC);
                AddRecipients(shellMessage.BccRecipients, OlMailRecipientType.olBCC);

                // ResolveAll runs once, after the To, CC and BCC addresses have all been added.
                recipients.ResolveAll();

                return shellMessage.Info;
            }
            finally
            {
                ComObjectHelper.Release(recipients, rec);
            }
        }

        public static void CloseInspector(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            Inspector insp = null;
            try
            {
                insp = mailItem.GetInspector;
                // olDiscard closes the inspector without saving pending edits. If it is already
                // closed, the error is logged and swallowed.
                insp.Close(OlInspectorClose.olDiscard);
            }
            catch (Exception ex)
            {
                // Occurs occasionally if inspector was already closed. 
                LoggingHelper.LoggingService.Error(ex, @"Close inspector for MailItem failed.");
            }
            finally
            {
                ComObjectHelper.Release(insp);
            }
        }

        public static string MoveToOutbox(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            NameSpace sess = null;
            MAPIFolder outbox = null;
            MailItem outboxMessage = null;

            try
            {
                sess = ServiceLocator.Current.GetInstance<Application>().Session;
                outbox = sess.GetDefaultFolder(OlDefaultFolders.olFolderOutbox);
                // Move returns the item in its new folder, and its EntryID is what the caller
                // receives. Null is returned when the move yields no MailItem or no ID, or when it
                // fails.
                outboxMessage = mailItem.Move(outbox) as MailItem;
                if (outboxMessage == null || outboxMessage.EntryID == null)
                {
                    return null;
                }

                LoggingHelper.LoggingService.Info($@"Moved to Outbox; new entryID: {outboxMessage.EntryID}");
                return outboxMessage.EntryID;
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, "Error moving MailItem to outbox");
                return null;
            }
            finally
            {
                ComObjectHelper.Release(sess, outbox, outboxMessage);
            }
        }

        public static bool IsReOpeningAsNonModal(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            // A missing property reads as false through GetUserProperty's default, so deleting the
            // property is equivalent to clearing the flag.
            return mailItem.GetUserProperty<bool>(ReOpeningPropertyName);
        }

        public static void SetReOpeningAsNonModalFlag(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            LoggingHelper.LoggingService.Debug($"{LogPrefix} SetReOpeningAsNonModalFlag {mailItem.EntryID}");
            // Stored as an Outlook yes/no user property; ClearReOpeningAsNonModalFlag deletes it
            // rather than writing false.
            mailItem.SetUserProperty<bool>(ReOpeningPropertyName, true);
        }

        public static void ClearReOpeningAsNonModalFlag(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            LoggingHelper.LoggingService.Debug($"{LogPrefix} ClearReOpeningAsNonModalFlag {mailItem.EntryID}");
            mailItem.RemoveUserProperty(ReOpeningPropertyName);
        }

        public static bool HasModalInspector(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            // Any non-null header value counts as handled. A missing header, or an error while
            // reading it (GetHeaderValue returns null), means modal.
            return mailItem.GetHeaderValue(HeaderInspectorCreationHandled) == null;
        }

        public static void SetHandledInspectorCreationFlag(this MailItem mailItem)
        {
            if (mailItem == null)
            {
                throw new ArgumentNullException(nameof(mailItem));
            }

            LoggingHelper.LoggingService.Debug($"{LogPrefix} SetHandledInspectorCreationFlag {mailItem.EntryID}");
            // Written as a transport header, not a user property, so it is read back through
            // GetHeaderValue; the value "1" itself is never inspected.
            mailItem.SetTransportHeaderString(HeaderInspectorCreationHandled, "1");
        }

        #endregion
    }
}
