/*
 * Wraps one options page in a modal window and turns the messages its view model sends into window
 * actions: close with OK, show the item browser, or start an update check. The handlers registered
 * with the view model as token react only to this page's messages.
 */
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Forms;
using Mitero.Extensions;
using Mitero.Services;
using Mitero.Wpf.Dialogs.ItemBrowser;
using Mitero.Wpf.Messages;

namespace Mitero.Wpf.Dialogs.OptionsDialog
{
    /// <summary>
    /// Hosts one options page. The page's view model is the token of the messages it sends: close,
    /// pick a folder, check for updates.
    /// </summary>
    public class OptionsChildDialogHost : BaseHostWindow
    {
        public OptionsChildDialogHost(UserControl view, string title)
        {
            Text = title;
            HostedView.Attach(this, view);

            var viewModel = view.DataContext;
            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(DialogResult.OK));
            Messenger.Current.Register<DisplayItemBrowserMessage>(this, viewModel, ShowItemBrowser);
            Messenger.Current.Register<CheckForUpdatesMessage>(this, viewModel, _ =>
                Ioc.ServiceLocator.GetInstance<IUpdateService>().CheckForUpdatesAsync(this).Forget());
            // No token here, so this dialog closes with Cancel whoever sends the message.
            Messenger.Current.Register<CloseOptionsDialogMessage>(this, _ => this.CloseWith(DialogResult.Cancel));
        }

        private void ShowItemBrowser(DisplayItemBrowserMessage message)
        {
            var browser = WindowManager.ShowDialog(() => new ItemBrowserHost(message.Options), this);
            message.Callback?.Invoke(browser.Result);
        }
    }
}
