using System;
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.Login;

namespace Mitero.Wpf.Views.Login
{
    /// <summary>
    /// Gives the web sign-in view for the sign-in that was begun.
    /// </summary>
    public class LoginViewFactory : ILoginViewFactory
    {
        public UserControl Get()
        {
            var viewModel = LoginViewModel.Current ?? throw new InvalidOperationException("No web sign-in was begun.");
            return new LoginView(viewModel);
        }
    }
}
