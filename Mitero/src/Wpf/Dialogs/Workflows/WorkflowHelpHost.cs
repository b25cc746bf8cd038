using ShareFile.Api.Client.Models;
using Mitero.Wpf.Views.Workflows;

namespace Mitero.Wpf.Dialogs.Workflows
{
    /// <summary>
    /// Explains what happens next for the kind of review; the view sets SkipConfirmation and the
    /// result when the user confirms.
    /// </summary>
    public class WorkflowHelpHost : BaseHostWindow
    {
        public WorkflowHelpHost(WorkflowType type)
        {
            HostedView.Attach(this, new WorkflowFinishView(this, type));
        }

        /// <summary>
        /// True when the user asked not to see this explanation again.
        /// </summary>
        public bool SkipConfirmation { get; set; }
    }
}
