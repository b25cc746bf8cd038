/*
 * Creates the view model and its view, puts the view into this window and closes the window with
 * OK when that view model sends its close message.
 */
using System.Windows.Forms;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.AttachmentConversion;
using Mitero.Wpf.Views.AttachmentConversion;

namespace Mitero.Wpf.Dialogs.AttachmentConversion
{
    /// <summary>
    /// Asks once how attachments should be converted to links.
    /// </summary>
    public class AttachmentConversionHost : BaseHostWindow
    {
        public AttachmentConversionHost()
        {
            var viewModel = new AttachmentConversionViewModel();
            HostedView.Attach(this, new AttachmentConversionView(viewModel));
            // The token limits closing to messages from this view model. There is no cancel path
            // here, so the result is always OK.
            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(DialogResult.OK));
        }
    }
}
