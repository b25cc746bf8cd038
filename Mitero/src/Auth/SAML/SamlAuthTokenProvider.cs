using System;
using System.Net;
using System.Threading.Tasks;
using Mitero.Services;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.SAML
{
    /// <summary>
    /// Signs in silently through the identity provider of the preconfigured SSO subdomain, with
    /// the Windows credentials of the current user, and exchanges the SAML assertion for a token.
    /// Without a preconfigured subdomain there is nothing to sign in to and null is returned.
    /// </summary>
    public class SamlAuthTokenProvider : ISamlAuthTokenProvider
    {
        const string LogPrefix = "[SamlAuthTokenProvider]";
        readonly ISamlAuthentication samlAuthentication;
        readonly IOAuthServiceFactory oAuthServiceFactory;
        readonly ISettingsProvider settingsProvider;
        readonly ILoggingService loggingService;

        public SamlAuthTokenProvider(ISamlAuthentication samlAuthentication, IOAuthServiceFactory oAuthServiceFactory, ISettingsProvider settingsProvider, ILoggingService loggingService)
        {
            this.samlAuthentication = samlAuthentication;
            this.oAuthServiceFactory = oAuthServiceFactory;
            this.settingsProvider = settingsProvider;
            this.loggingService = loggingService;
        }

        public async Task<OAuthToken> GetOAuthToken()
        {
            var authSettings = settingsProvider.AuthSettings;
            if (string.IsNullOrWhiteSpace(authSettings.PreconfiguredSubdomain))
            {
                loggingService.Info($"{LogPrefix} No SSO subdomain is configured, skipping SAML sign-in.");
                return null;
            }

            var controlPlane = ShareFileControlPlanes.Values[authSettings.PreconfiguredApiControlPlane] ?? ShareFileControlPlanes.Values.Default;
            string appControlPlane = authSettings.PreconfiguredAppControlPlane ?? controlPlane.AppCP;
            try
            {
                var response = await samlAuthentication.GetSamlToken(CredentialCache.DefaultNetworkCredentials, authSettings.PreconfiguredSubdomain,
                    appControlPlane, authSettings.PreconfiguredSamlProvider).ConfigureAwait(false);

                var token = await oAuthServiceFactory.GetInstance(controlPlane)
                    .ExchangeSamlAssertionAsync(response.SamlToken, response.Subdomain, response.AppControlPlane).ConfigureAwait(false);
                token.ApiControlPlane = token.ApiControlPlane ?? authSettings.PreconfiguredApiControlPlane ?? controlPlane.ApiCP;
                return token;
            }
            catch (Exception ex)
            {
                // A failed silent sign-in falls through to the next way of signing in.
                loggingService.Error(ex, $"{LogPrefix} SAML sign-in failed.");
                return null;
            }
        }
    }
}
