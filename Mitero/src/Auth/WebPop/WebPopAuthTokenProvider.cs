/*
 * Signs in interactively with the OAuth authorization-code flow. GetOAuthToken builds the account
 * host from the preconfigured or last-used subdomain and the app control plane, then starts a
 * login that opens the web sign-in window on the authorize page. It waits for the window's
 * response: cancellation is counted in the registry and rethrown as WebPopCanceledException, an
 * OAuth error is thrown as OAuthErrorException, and an authorization code is exchanged for a token
 * at the chosen control plane.
 */
using System;
using System.Threading.Tasks;
using Mitero.Messages;
using Mitero.Services;
using Mitero.Wpf.ViewModels.Login;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.WebPop
{
    /// <summary>
    /// Signs in through the web sign-in window: the window opens on the account's sign-in page,
    /// and the authorization code it ends with is exchanged for a token.
    /// </summary>
    public class WebPopAuthTokenProvider : IWebPopAuthTokenProvider
    {
        const string LogPrefix = "[WebPopAuthTokenProvider]";
        const string AuthorizePath = "oauth/authorize";
        const string CompletePath = "oauth/complete";
        readonly IOAuthServiceFactory oAuthServiceFactory;
        readonly ISettingsProvider settingsProvider;
        readonly IRegistryService registryService;
        readonly ILoggingService loggingService;

        public WebPopAuthTokenProvider(IOAuthServiceFactory oAuthServiceFactory, ISettingsProvider settingsProvider, IRegistryService registryService, ILoggingService loggingService)
        {
            this.oAuthServiceFactory = oAuthServiceFactory;
            this.settingsProvider = settingsProvider;
            this.registryService = registryService;
            this.loggingService = loggingService;
        }

        public async Task<OAuthToken> GetOAuthToken()
        {
            var authSettings = settingsProvider.AuthSettings;
            // A missing or unknown preconfigured API control plane falls back to the default
            // control plane.
            var controlPlane = ShareFileControlPlanes.Values[authSettings.PreconfiguredApiControlPlane] ?? ShareFileControlPlanes.Values.Default;
            string subdomain = authSettings.PreconfiguredSubdomain ?? authSettings.LastAuthenticatedSubdomain;
            // For example, subdomain "acme" with app control plane "app.test" gives host
            // "acme.app.test". With no subdomain, the host is just "app.test".
            string host = (string.IsNullOrWhiteSpace(subdomain) ? "" : subdomain + ".") + (authSettings.PreconfiguredAppControlPlane ?? controlPlane.AppCP);
            var completionUri = new Uri($"https://{host}/{CompletePath}");
            // The redirect URI is the escaped absolute completion URI, so the sign-in ends on the
            // same host's oauth/complete page.
            var startUri = new Uri($"https://{host}/{AuthorizePath}?response_type=code&client_id={Uri.EscapeDataString(controlPlane.ClientId)}&redirect_uri={Uri.EscapeDataString(completionUri.AbsoluteUri)}");

            loggingService.Info($"{LogPrefix} Opening the web sign-in window.");
            var login = LoginViewModel.Begin(startUri, completionUri);
            Messenger.Current.Send(new StartWebPopMessage());

            IOAuthResponse response;
            try
            {
                response = await login.Response.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // The count is raised before the throw, so every cancelled window is recorded even
                // if callers handle the exception.
                registryService.WebPopDialogCanceledCount++;
                throw new WebPopCanceledException();
            }

            if (response is OAuthError error)
            {
                throw new OAuthErrorException(error);
            }

            // The code is exchanged at the same control plane whose client id was placed in the
            // start URI.
            var token = await oAuthServiceFactory.GetInstance(controlPlane).ExchangeAuthorizationCodeAsync((OAuthAuthorizationCode)response).ConfigureAwait(false);
            // When the token names no API control plane, it takes the API domain of the control
            // plane used for the exchange.
            token.ApiControlPlane = token.ApiControlPlane ?? controlPlane.ApiCP;
            return token;
        }
    }
}
