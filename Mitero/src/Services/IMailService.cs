using System;
using System.Threading.Tasks;
using Mitero.Models;
using Mitero.Services.Analytics;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// Send pipeline: PrepareItemForSend runs before the send, and ProcessSentMailItemAsync must
    /// run last, after attachments are resolved.
    /// </summary>
    public interface IMailService
    {
        /// <summary>
        /// Prepares the Outlook MailItem by assigning unassigned values from temporary placeholders.
        /// , calling the save dialog if needed, and saving it before a send so any attachments are resolved.
        /// </summary>
        bool PrepareItemForSend(MailItem mailItem);

        /// <summary>
        /// Process the sent mailitem. This method must be called last in the send callback chain
        /// because it relies on post-attachment resolution values.
        /// </summary>
        Task ProcessSentMailItemAsync(SendSpecification sendSpec);

        /// <summary>
        /// Find the first in the Outlook.Namespace.Folders collection matching the given key,
        /// remove the "new message body" header if one exists,
        /// and execute the action.
        /// 
        /// The current thread is suspended until the required Outlook.MailItem is UI-loaded.
        /// </summary>
        /// <param name="entryID">The key to identify the item.</param>
        /// <param name="action">The action to execute with the retrieved mail item.</param>
        /// <seealso href="http://msdn.microsoft.com/en-us/library/office/bb463438.aspx">Getting a pointer to an item in Outlook</seealso>
        Task FindMailItemByEntryIDAsync(string entryID, Func<MailItem, Task> action);

        /// <summary>
        /// Find and process the most recently sent Outlook.MailItem with matching email address with no attachments.
        /// 
        /// The current thread is suspended until the required Outlook.MailItem is UI-loaded.
        /// </summary>
        /// <param name="action">The action to execute with the retrieved mail item.</param>
        void FindMailItemByEntryID(string entryID, Action<MailItem> action);

        /// <summary>
        /// Handle an exception that is thrown immediately upon item send.
        /// </summary>
        /// <param name="sendSpec">The <see cref="SendSpecification"/></param>
        /// <param name="exception">The <see cref="System.Exception"/></param>
        void HandleFailedSend(SendSpecification sendSpec, Exception exception);

        /// <summary>
        /// Check if send was interrupted by looking for orphaned Outlook.MailItems in the outbox matching the last send specification.
        /// </summary>
        /// <param name="item">The <see cref="MailItem"/> to check</param>
        /// <param name="folder">The <see cref="OlDefaultFolders"/> to check</param>
        void TryResumeInterruptedSend(MailItem item, OlDefaultFolders folder);

        /// <summary>
        /// Get a pre-formatted string to be presented and sent with Unhandled Exception messages.
        /// </summary>
        /// <returns>A pre-formatted string with current info on logged in user and version.</returns>
        string GetEnvironmentInfo();
    }
}
