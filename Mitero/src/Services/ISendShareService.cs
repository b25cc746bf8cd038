using Mitero.Models;
using Mitero.ShareInfo;
using System.Threading.Tasks;

namespace Mitero.Services
{
    /// <summary>
    /// Returns the SendSpecification with the share links applied to it.
    /// </summary>
    public interface ISendShareService
    {
        /// <summary>
        /// Generate Share URLs and update the message body
        /// </summary>
        /// <param name="sendSpec">The SendSpec to be sent</param>
        Task<SendSpecification> ProcessSendShareAsync(SendSpecification sendSpec);
    }
}
