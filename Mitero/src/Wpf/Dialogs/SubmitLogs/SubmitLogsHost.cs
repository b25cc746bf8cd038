/*
 * Shows the log upload view in a modal window and closes it with OK when its view model sends
 * DialogCloseMessage with itself as the token.
 */
using System.Windows.Forms;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.SubmitLogs;
using Mitero.Wpf.Views.SubmitLogs;

namespace Mitero.Wpf.Dialogs.SubmitLogs
{
    /// <summary>
    /// Uploads the logs on request and shows the receipt.
    /// </summary>
    public class SubmitLogsHost : BaseHostWindow
    {
        public SubmitLogsHost()
        {
            var viewModel = new SubmitLogsViewModel();
            HostedView.Attach(this, new SubmitLogsView(viewModel));
            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(DialogResult.OK));
        }
    }
}
