using System.Windows;
using System.Windows.Navigation;
using Mitero.Wpf.Actions;
using Mitero.Wpf.ViewModels.ConnectorAuthentication;

namespace Mitero.Wpf.Views.ConnectorAuthentication
{
    /// <summary>
    /// Asks for a user name and password, or shows the connector's web sign-in form when that is
    /// the only scheme it offers.
    /// </summary>
    public partial class ConnectorAuthenticationView : ConnectorAuthenticationViewBase
    {
        public ConnectorAuthenticationView()
        {
            InitializeComponent();
        }

        private ConnectorAuthenticationViewModel ViewModel => DataContext as ConnectorAuthenticationViewModel;

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.RequireFormsAuth == true)
            {
                CredentialsPanel.Visibility = Visibility.Collapsed;
                OkButton.Visibility = Visibility.Collapsed;
                FormsBrowser.Visibility = Visibility.Visible;
                FormsBrowser.Navigate(ViewModel.FormsAuthUrl);
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.Password = PasswordBox.SecurePassword;
            }
        }

        /// <summary>
        /// Each page the form reaches is offered to the view model; the redirect that carries the
        /// code finishes the sign-in.
        /// </summary>
        private async void FormsBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            if (ViewModel == null || e.Uri == null)
            {
                return;
            }

            var response = await ViewModel.TryCompleteFormsAuthenticationAsync(e.Uri);
            switch (response.Status)
            {
                case FormsAuthStatus.Success:
                    OnCompleted(true);
                    break;
                case FormsAuthStatus.Incomplete:
                    break;
                default:
                    ErrorText.Text = response.Message;
                    break;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            OnCompleted(false);
        }
    }
}
