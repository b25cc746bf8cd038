using System.Windows.Forms;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.Workflows;
using Mitero.Wpf.Views.Workflows;

namespace Mitero.Wpf.Dialogs.Workflows
{
    /// <summary>
    /// Starts a review: ShowDialog gives OK once the document and options are complete, and Result
    /// holds them.
    /// </summary>
    public class WorkflowApprovalHost : BaseHostWindow
    {
        public WorkflowApprovalHost()
        {
            Result = new StartWorkflowViewModel();
            HostedView.Attach(this, new WorkflowApprovalView(this, Result));
            // Sent without a token when the add-in is disabled.
            Messenger.Current.Register<CloseWorkflowApprovalDialogMessage>(this, _ => this.CloseWith(DialogResult.Cancel));
        }

        public StartWorkflowViewModel Result { get; }
    }
}
