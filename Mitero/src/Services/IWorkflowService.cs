using System.Threading.Tasks;
using Mitero.Models;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// InitiateWorkflowAsync runs before the send and ProcessWorkflowsAsync after it.
    /// </summary>
    public interface IWorkflowService
    {
        /// <summary>
        /// Perform the required pre-send steps to collect, initiate the required workflow.
        /// Currently calls the AddWorkflowAsync method.
        /// </summary>
        /// <param name="windowType">The type of window the workflow is being performed on (MailItem or Inspector)</param>
        Task InitiateWorkflowAsync(OutlookWindowType windowType);

        /// <summary>
        /// Perform the required post-send steps.
        /// </summary>
        /// <param name="sendSpec">The <see cref="SendSpecification"/></param>
        Task ProcessWorkflowsAsync(SendSpecification sendSpec);
    }
}
