using System;
using System.Threading.Tasks;
using Mitero.Models;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// Runs an action only after Outlook has finished resolving the mail item or attachment it
    /// depends on.
    /// </summary>
    public interface IDelayedActionService
    {
        /// <summary>
        /// Wait for an added attachment to be resolved.
        /// </summary>
        /// <param name="action">The action to execute.</param>
        Task ExecuteAsync(Action action);

        /// <summary>
        /// Retrieve the last referenced email or sent email, then execute the action passing the email as parameter.<c>T</c>
        /// </summary>
        /// <param name="action">The action to execute.</param>
        Task ExecuteWithContextAsync(OutlookWindowType windowType, Action<MailItem> action);
    }
}
