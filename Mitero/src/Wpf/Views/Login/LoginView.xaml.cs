using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Mitero.Wpf.ViewModels.Login;

namespace Mitero.Wpf.Views.Login
{
    /// <summary>
    /// Web sign-in page; every address the page goes to is offered to the view model, which ends
    /// the sign-in at its completion address.
    /// </summary>
    public partial class LoginView : UserControl
    {
        public LoginView(LoginViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        private LoginViewModel ViewModel => DataContext as LoginViewModel;

        private void LoginView_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                Browser.Navigate(ViewModel.StartUri);
            }
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if (ViewModel != null && ViewModel.TryComplete(e.Uri))
            {
                e.Cancel = true;
            }
        }
    }
}
