using System.Windows.Forms;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.ShareLatestInfo;
using Mitero.Wpf.Views.ShareLatestInfo;

namespace Mitero.Wpf.Dialogs.ShareLatestInfo
{
    /// <summary>
    /// Explains sharing the latest version and lets the user keep or turn it off.
    /// </summary>
    public class ShareLatestInfoHost : BaseHostWindow
    {
        public ShareLatestInfoHost()
        {
            var viewModel = new ShareLatestInfoViewModel();
            HostedView.Attach(this, new ShareLatestInfoView(viewModel));
            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(DialogResult.OK));
        }
    }
}
