using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Mitero.ShareInfo;

namespace Mitero.Services
{
    /// <summary>
    /// Handles attachment conversion, dummy attachments and file selection for one Outlook window
    /// type.
    /// </summary>
    public interface IAttachmentService
    {
        /// <summary>
        /// Converts all attachment to ShareFile links.
        /// </summary>
        /// <param name="mailItem">The Outlook.MailItem containing the attachments.</param>
        void ConvertAllAttachments(MailItem mailItem, OutlookWindowType windowType, ShareOptions options = null);

        /// <summary>
        /// Converts the email attachments.
        ///</summary>
        /// <param name="mailItem">The mail item.</param>
        SendShareInfo TryConvertAttachments(MailItem mailItem, IEnumerable<string> localFilePaths = null);

        /// <summary>
        /// Handles the outlook attachment added event.
        /// </summary>
        bool HandleOutlookAttachmentAddedEvent(MailItem mailItem, Attachment attachment, OutlookWindowType windowType);

        /// <summary>
        /// Adds an email banner and upload options. 
        /// Calls either the App.AddTraditionalBanner, App.AddTraditionalMimeBanner.
        /// If there are SFAttachments, then calls App.ShowOptionsDialog; If there are no SFAttachments,
        /// the "with MsgBox" suffix is concatenated to the appropriate App method: "AddTraditionalBannerWithMsgBox", "TraditionalMimeBannerWithMsgBox"
        /// </summary>
        Task ShowShareOptionsDialogAsync(OutlookWindowType windowType);

        /// <summary>
        /// Attaches a dummy html file. Removing all attachments results in the Outlook body converting from Rich text to Plain text.
        /// </summary>
        /// <param name="mailItem">The Outlook.MailItem containing the attachments.</param>
        void AttachDummyHtmlFile(MailItem mailItem);

        /// <summary>
        /// Attaches a dummy text file
        /// </summary>
        /// <param name="mailItem">The Outlook.MailItem containing the attachments.</param>
        void AttachDummyTextFile(MailItem mailItem);

        /// <summary>
        /// The bool result tells whether the add-in took over Outlook's own attach-files action for
        /// this window.
        /// </summary>
        bool OverrideOutlookAttachFiles(OutlookWindowType windowType);

        /// <summary>
        /// With promptForOptions set, the share options are shown as well as the file picker.
        /// </summary>
        Task SelectLocalFilesAsync(OutlookWindowType windowType, bool promptForOptions = false);

        /// <summary>
        /// Same as SelectLocalFilesAsync, but picks files already stored in ShareFile.
        /// </summary>
        Task SelectShareFileFilesAsync(OutlookWindowType windowType, bool promptForOptions = false);

        /// <summary>
        /// Saves the attachments in the open email to ShareFile.
        /// </summary>
        Task SaveAttachmentsToShareFileAsync(object controlContext);
    }
}
