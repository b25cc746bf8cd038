using Microsoft.Office.Interop.Outlook;
using System.Threading.Tasks;

namespace Mitero.Wpf.ViewModels.EncryptedEmail
{
    /// <summary>
    /// Gives the body of an encrypted email, fetched from the file server, for display in the
    /// reading window.
    /// </summary>
    public interface IEncryptedEmailViewModel
    {
        /// <summary>
        /// Gets the email content (html format)
        /// </summary>
        string MessageContent { get; }

        /// <summary>
        /// True is the UX should display the control, false otherwise
        /// </summary>
        bool CanDisplay { get; }

        /// <summary>
        /// Initializes the view model with email content retrieved
        /// from the ShareFile file server.
        /// </summary>
        /// <param name="mailItem">Encrypted email to initialize with.</param>
        Task InitializeAsync(MailItem mailItem);
    }
}
