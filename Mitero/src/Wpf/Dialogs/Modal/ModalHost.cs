/*
 * Builds the view model from the type, message and optional title, titles the window with its text
 * and closes on that view model's close message.
 */
using System.Windows.Forms;
using Mitero.Wpf.Enumerations;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.Modal;
using Mitero.Wpf.Views.Modal;

namespace Mitero.Wpf.Dialogs.Modal
{
    /// <summary>
    /// Single-button information, success, warning or error dialog behind the window manager's
    /// Show*Modal methods.
    /// </summary>
    public class ModalHost : BaseHostWindow
    {
        public ModalHost(ModalType modalType, string message, string title = null)
        {
            ViewModel = new ModalViewModel(modalType, message, title);
            Text = ViewModel.TitleText;
            HostedView.Attach(this, new ModalView(ViewModel));
            // With a single button there is no cancel path, so the result is always OK.
            Messenger.Current.Register<DialogCloseMessage>(this, ViewModel, _ => this.CloseWith(DialogResult.OK));
        }

        public ModalViewModel ViewModel { get; }
    }
}
