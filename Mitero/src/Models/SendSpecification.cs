using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using Mitero.Mail;
using Mitero.ShareInfo;

namespace Mitero.Models
{
    /// <summary>
    /// What a send needs after the ItemSend handler has returned: which message (EntryID and the
    /// folder it sits in), its shares, and the recipients to alias. The upload queue carries it
    /// and counts failed attempts on it.
    /// </summary>
    public class SendSpecification
    {
        public string EntryID { get; set; }
        public OlDefaultFolders Folder { get; set; }
        public List<ShareInfoBase> ShareInfoList { get; }
        public bool IsEncrypted { get; }
        public string Subject { get; }
        public RecipientsByType RecipientsToAlias { get; }
        public string SendingUser { get; }
        public int UploadFailureCount { get; set; }

        public SendSpecification(string entryId, OlDefaultFolders folder, List<ShareInfoBase> shareInfoList, bool isEncrypted,
            string subject, RecipientsByType recipientsToAlias, string sendingUser)
        {
            EntryID = entryId;
            Folder = folder;
            ShareInfoList = shareInfoList;
            IsEncrypted = isEncrypted;
            Subject = subject;
            RecipientsToAlias = recipientsToAlias;
            SendingUser = sendingUser;
        }
    }
}
