using Mitero.Models;
using Mitero.ShareInfo;
using System.Threading.Tasks;

namespace Mitero.Services
{
    /// <summary>
    /// Handles file-request shares, both before and after the send.
    /// </summary>
    public interface IRequestShareService
    {
        /// <summary>
        /// Generate Share URLs and update the message body
        /// </summary>
        /// <param name="sendSpec">The SendSpec to be sent</param>
        Task ProcessRequestSharesAsync(SendSpecification sendSpec);

        /// <summary>
        /// Show share options dialog and add the file request banner to the email / apt message
        /// </summary>
        Task AddRequestShareAsync(OutlookWindowType windowType, bool promptForOptions);
    }
}
