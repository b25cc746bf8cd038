using System.Windows.Forms;
using Mitero.Wpf.ViewModels.ThirdPartyNotices;
using Mitero.Wpf.Views.ThirdPartyNotices;

namespace Mitero.Wpf.Dialogs.ThirdPartyNotices
{
    /// <summary>
    /// Shows the third-party notices file that ships with the add-in.
    /// </summary>
    public class ThirdPartyNoticesHost : BaseHostWindow
    {
        public ThirdPartyNoticesHost()
        {
            var view = new ThirdPartyNoticesView(new ThirdPartyNoticesViewModel());
            view.CloseRequested += (s, e) => this.CloseWith(DialogResult.OK);
            HostedView.Attach(this, view);
        }
    }
}
