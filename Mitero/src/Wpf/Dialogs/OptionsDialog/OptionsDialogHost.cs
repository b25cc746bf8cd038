using System.Windows.Forms;
using Mitero.Wpf.Messages;
using Mitero.Wpf.Views.OptionsDialog;

namespace Mitero.Wpf.Dialogs.OptionsDialog
{
    /// <summary>
    /// The options dialog: the summary of every settings area, each edited in a child dialog that
    /// OpenChildDialogMessage asks for.
    /// </summary>
    public class OptionsDialogHost : BaseHostWindow
    {
        public OptionsDialogHost()
        {
            Text = Mitero.Localization.Localized.RibbonPluginOptions;
            var view = new OptionsDialogView();
            var viewModel = view.DataContext;
            HostedView.Attach(this, view);

            Messenger.Current.Register<OpenChildDialogMessage>(this, viewModel, OpenChildDialog);
            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(DialogResult.OK));
            // Sent without a token when the add-in is disabled or feedback is sent.
            Messenger.Current.Register<CloseOptionsDialogMessage>(this, _ => this.CloseWith(DialogResult.Cancel));
        }

        private void OpenChildDialog(OpenChildDialogMessage message)
        {
            new OptionsChildDialogHost(message.View, message.Title).ShowDialog(this);
        }
    }
}
