using System;
using System.Threading.Tasks;
using Mitero.Models;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// Reply state is held across messages. Both Next* properties belong to the next message sent
    /// and must be set before that send.
    /// </summary>
    public interface IEncryptedEmailService
    {
        /// <summary>
        /// EE is being toggled for a new email and will not have a message ID.
        /// The next email to be sent will be replied to the encrypted email referenced here.
        /// </summary>
        Uri NextMessageEncryptedReplyUrl { get; set; }

        /// <summary>
        /// Allows us to keep track of the original email entry ID incase a user is quick switching examinations.
        /// This allow us to continue to properly show the encrypted email views.
        /// </summary>
        string NextMessageEncryptedReplyEntryId { get; set; }

        /// <summary>
        /// Checks if the mail is a reply to an encrypted email.
        /// </summary>
        void CheckIfReplyToEncryptedEmail(MailItem mailItem);

        /// <summary>
        /// Prepare the encrypted email for send.
        /// </summary>
        /// <param name="sendSpec"></param>
        Task<SendSpecification> ProcessEncryptedEmailAsync(SendSpecification sendSpec);

        /// <summary>
        /// when the encrypted button is toggled
        /// </summary>
        /// <param name="pressed">is on or off</param>
        void ToggleEncryptedEmail(OutlookWindowType windowType, bool pressed, bool promptForOptions = false);

        /// <summary>
        /// Allow the recipients to select the segure email sharing options.
        /// </summary>
        void ShowOptionsDialog(OutlookWindowType windowType);
    }
}
