using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// Reacts to explorer and inline-response events. Call Stop to detach its handlers.
    /// </summary>
    public interface IExplorerService
    {
        /// <summary>
        /// Setup for an open operation.
        /// </summary>
        void HandleExplorerOpen();

        /// <summary>
        /// Deactivate when explorer is closed.
        /// </summary>
        void HandleExplorerClose();

        /// <summary>
        /// Update controls according to current selection.
        /// </summary>
        void HandleExplorerSelectionChanged();

        /// <summary>
        /// Setup for an inline response open operation.
        /// </summary>
        Task HandleInlineResponseOpened(MailItem mailItem);

        /// <summary>
        /// Deactivate when inline response is closed.
        /// </summary>
        void HandleInlineResponseClosed();

        /// <summary>
        /// Event Handler for when a new email is created, and the user clicks the Convert / ShareFile Attachment
        /// or saves the email (i.e. <code>e.Control.Context is Microsoft.Office.Interop.Outlook.MailItem)</code>
        /// </summary>
        /// 
        /// Save to ShareFile:
        /// First, SaveToShareFile is always invoked, independent of whether there are attachments. Even if there
        /// are no attachments, the shareFile share button has been clicked, so SaveToShareFile is always
        /// invoked.
        void ConvertAttachments();

        /// <summary>
        /// clean up handlers
        /// </summary>
        void Stop();
    }
}
