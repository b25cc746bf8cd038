using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Mitero.Wpf.Messages;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Wpf.ViewModels.Login
{
    /// <summary>
    /// One web sign-in: the page the browser opens and the address the sign-in ends at. The code
    /// that asks for the sign-in calls Begin, sends StartWebPopMessage (the login window then opens
    /// on Current) and awaits Response, which ends with the OAuth answer or is cancelled when the
    /// window closes first.
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private readonly OAuth2AuthenticationHelper authenticationHelper;
        private readonly TaskCompletionSource<IOAuthResponse> response = new TaskCompletionSource<IOAuthResponse>();

        public LoginViewModel(Uri startUri, Uri completionUri)
        {
            StartUri = startUri ?? throw new ArgumentNullException(nameof(startUri));
            authenticationHelper = new OAuth2AuthenticationHelper(completionUri ?? throw new ArgumentNullException(nameof(completionUri)));
        }

        /// <summary>
        /// The sign-in the login window shows; null when none was begun.
        /// </summary>
        public static LoginViewModel Current { get; private set; }

        public static LoginViewModel Begin(Uri startUri, Uri completionUri)
        {
            Current?.Cancel();
            Current = new LoginViewModel(startUri, completionUri);
            return Current;
        }

        public Uri StartUri { get; }

        public Task<IOAuthResponse> Response => response.Task;

        /// <summary>
        /// Offered every address the browser goes to; true once the sign-in has ended there, and
        /// the login window is then asked to close.
        /// </summary>
        public bool TryComplete(Uri uri)
        {
            if (uri == null || !authenticationHelper.IsComplete(uri, out var oauthResponse))
            {
                return false;
            }

            response.TrySetResult(oauthResponse);
            Messenger.Current.Send(new DialogCloseMessage(), this);
            return true;
        }

        /// <summary>
        /// Ends a sign-in that did not finish, e.g. when the user closed the window.
        /// </summary>
        public void Cancel()
        {
            response.TrySetCanceled();
        }
    }
}
