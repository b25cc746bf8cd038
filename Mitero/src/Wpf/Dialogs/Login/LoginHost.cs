using System.Windows.Forms;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.Login;
using Mitero.Wpf.Views.Login;

namespace Mitero.Wpf.Dialogs.Login
{
    /// <summary>
    /// The web sign-in window for LoginViewModel.Current. It closes when the sign-in ends; closing
    /// it first cancels the sign-in.
    /// </summary>
    public class LoginHost : BaseHostWindow
    {
        public LoginHost()
            : this(new LoginViewFactory())
        {
        }

        public LoginHost(ILoginViewFactory viewFactory)
        {
            Text = Mitero.Localization.Localized.Log_In;
            var view = viewFactory.Get();
            var viewModel = view.DataContext as LoginViewModel;
            HostedView.Attach(this, view);

            Messenger.Current.Register<DialogCloseMessage>(this, viewModel, _ => this.CloseWith(DialogResult.OK));
            FormClosed += (s, e) => viewModel?.Cancel();
        }
    }
}
