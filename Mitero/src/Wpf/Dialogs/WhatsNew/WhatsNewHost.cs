using System.Windows.Forms;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.WhatsNew;
using Mitero.Wpf.Views.WhatsNew;

namespace Mitero.Wpf.Dialogs.WhatsNew
{
    /// <summary>
    /// The update dialog. It opens in the given mode and switches mode when the update service
    /// sends WhatsNewDialogUpdateMessage (sent without a token).
    /// </summary>
    public class WhatsNewHost : BaseHostWindow
    {
        private readonly WhatsNewViewModel viewModel;

        public WhatsNewHost(WhatsNewDialogMode dialogMode)
        {
            viewModel = new WhatsNewViewModel(dialogMode);
            HostedView.Attach(this, new WhatsNewView(viewModel));
            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(DialogResult.OK));
            Messenger.Current.Register<WhatsNewDialogUpdateMessage>(this, OnUpdateMessage);
        }

        private void OnUpdateMessage(WhatsNewDialogUpdateMessage message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action(() => OnUpdateMessage(message)));
                return;
            }

            viewModel.DialogMode = message.DialogMode;
        }
    }
}
