using System.Windows.Forms;
using Mitero.ShareInfo;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.CustomShareOptions;
using Mitero.Wpf.Views.CustomShareOptions;

namespace Mitero.Wpf.Dialogs.CustomShareOptions
{
    /// <summary>
    /// Share options for one message. ShowDialog gives OK when the user saved; Result then holds
    /// the new options.
    /// </summary>
    public class CustomShareOptionsHost : BaseHostWindow
    {
        public CustomShareOptionsHost(ShareOptions options, bool requireLogin, bool encrypted, SendShareInfo sendInfo = null)
        {
            var viewModel = new CustomShareOptionsViewModel(options, requireLogin, encrypted, sendInfo);
            HostedView.Attach(this, new CustomShareOptionsView(viewModel));

            Messenger.Current.Register<CustomShareOptionsDialogCloseMessage>(this, viewModel, OnClose);
            // Sent without a token when the add-in is disabled.
            Messenger.Current.Register<CustomShareOptionsDialogCloseMessage>(this, OnClose);
        }

        public ShareOptions Result { get; private set; }

        private void OnClose(CustomShareOptionsDialogCloseMessage message)
        {
            if (message.Success)
            {
                Result = message.Result;
            }

            this.CloseWith(message.Success ? DialogResult.OK : DialogResult.Cancel);
        }
    }
}
