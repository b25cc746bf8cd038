using Microsoft.Office.Interop.Outlook;
using System.Threading.Tasks;

namespace Mitero.Wpf.ViewModels.MessageHeader
{
    /// <summary>
    /// Interface for view models that implement MessageHeader views alongside
    /// the MessageReadWindow.
    /// </summary>
    public interface IMessageHeaderViewModel
    {
        /// <summary>
        /// Gets whether a message header UX should show this session.
        /// </summary>
        bool CanDisplay { get; }

        /// <summary>
        /// Initializes message header details
        /// </summary>
        /// <param name="mailItem">Message the header will represent</param>
        Task InitializeAsync(MailItem mailItem);
        
        /// <summary>
        /// Executes when a user decides to revoke share access
        /// </summary>
        Task RevokeShareAccessAsync();
    }
}
