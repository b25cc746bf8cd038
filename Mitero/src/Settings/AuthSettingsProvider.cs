/*
 * Holds the signed-in OAuth token with its subdomain and control planes, plus the token source and
 * network credentials, and mirrors them to an ISettingsProvider under "AuthSettingsProvider.*"
 * keys. The constructor loads the stored values into a fresh token. Callers then change Token or
 * the other properties, and nothing is written back until Save is called. The Preconfigured*
 * values are read from the registry service's SSO configuration on each access and are never
 * stored here.
 */
using System;
using System.Linq;
using Mitero.Enums;
using Mitero.Helpers;
using Mitero.Services;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Settings
{
    public class AuthSettingsProvider : IAuthSettingsProvider
    {
        private readonly ISettingsProvider settingsProvider;

        private readonly IRegistryService registryService;

        public string PreconfiguredSubdomain => registryService.SsoConfiguration.Subdomain;

        public string PreconfiguredSamlProvider => registryService.SsoConfiguration.SamlProvider;

        public string PreconfiguredAppControlPlane => registryService.SsoConfiguration.AppCP;

        public string PreconfiguredApiControlPlane => registryService.SsoConfiguration.ApiCP;

        public OAuthTokenSource OAuthTokenSource { get; set; }
        public string NetworkCredentials { get; set; }

        /// <summary>
        /// A token counts as empty when either the access or the refresh token is null or
        /// whitespace. A token holding only one of them is therefore treated as absent by Save and
        /// by the LastAuthenticated* properties.
        /// </summary>
        public bool IsTokenEmpty
        {
            get
            {
                return string.IsNullOrWhiteSpace(Token?.AccessToken) ||
                       string.IsNullOrWhiteSpace(Token?.RefreshToken);
            }
        }

        /// <summary>
        /// Both sides are compared in UTC, so offsets do not matter. A null Token counts as
        /// expired, and a stored expiration of DateTimeOffset.MinValue always reads as expired.
        /// </summary>
        public bool IsTokenExpired
        {
            get
            {
                return Token == null || Token.ExpirationDate.UtcDateTime < DateTime.Now.ToUniversalTime();
            }
        }

        /// <summary>
        /// Returns null whenever IsTokenEmpty is true, even if Token.Subdomain holds a loaded
        /// value; the two properties below follow the same rule. As a result, Save writes null to
        /// all three keys when the token is empty.
        /// </summary>
        public string LastAuthenticatedSubdomain
        {
            get
            {
                return !IsTokenEmpty ? Token.Subdomain : null;
            }
        }

        public string LastAuthenticatedAppControlPlane
        {
            get
            {
                return !IsTokenEmpty ? Token.ApplicationControlPlane : null;
            }
        }

        public string LastAuthenticatedApiControlPlane
        {
            get
            {
                return !IsTokenEmpty ? Token.ApiControlPlane : null;
            }
        }

        public OAuthToken Token { get; set; } = new OAuthToken();

        public Auth.WorkspaceSSO.WorkspaceUser WorkspaceUser { get; set; }

        public string FullyQualifiedBaseUrl => $"https://{Token.Subdomain}.{Token.ApiControlPlane}/";

        /// <summary>
        /// The response is cast directly, so a response whose runtime type is not OAuthToken throws
        /// InvalidCastException. The new token is kept in memory only until Save is called.
        /// </summary>
        public void SetOAuthToken(OAuthResponseBase response)
        {
            Token = (OAuthToken)response;
        }

        public AuthSettingsProvider(ISettingsProvider settingsProvider)
        {
            if (settingsProvider == null)
            {
                throw new ArgumentNullException("settingsProvider");
            }

            this.settingsProvider = settingsProvider;
            this.registryService = ServiceLocator.Current.GetInstance<IRegistryService>();

            Load();
        }

        public void Save()
        {
            settingsProvider["AuthSettingsProvider.Subdomain"] = LastAuthenticatedSubdomain;
            settingsProvider["AuthSettingsProvider.AppControlPlane"] = LastAuthenticatedAppControlPlane;
            settingsProvider["AuthSettingsProvider.ApiControlPlane"] = LastAuthenticatedApiControlPlane;

            // Only a token with both access and refresh values is written. Otherwise the four
            // token keys are removed, so the next Load finds no token.
            if (!IsTokenEmpty)
            {
                settingsProvider["AuthSettingsProvider.AccessToken"] = Token.AccessToken;
                settingsProvider["AuthSettingsProvider.RefreshToken"] = Token.RefreshToken;
                settingsProvider["AuthSettingsProvider.TokenExpiration"] = new Boxed<DateTimeOffset>(Token.ExpirationDate);
                settingsProvider["AuthSettingsProvider.OAuthTokenSource"] = new Boxed<OAuthTokenSource>(OAuthTokenSource);
            }
            else
            {
                settingsProvider.Remove("AuthSettingsProvider.AccessToken");
                settingsProvider.Remove("AuthSettingsProvider.RefreshToken");
                settingsProvider.Remove("AuthSettingsProvider.TokenExpiration");
                settingsProvider.Remove("AuthSettingsProvider.OAuthTokenSource");
            }

            // A null value writes nothing, so credentials stored earlier stay in place.
            if (NetworkCredentials != null)
            {
                settingsProvider["AuthSettingsProvider.NetworkCredentials"] = NetworkCredentials;
            }

            settingsProvider.Save();
        }

        private void Load()
        {
            // Blank or whitespace stored values become null, so an empty subdomain or control
            // plane is treated the same as a missing one.
            string subdomain = settingsProvider.GetValueOrDefault("AuthSettingsProvider.Subdomain", (string)null);
            Token.Subdomain = string.IsNullOrWhiteSpace(subdomain) ? null : subdomain;

            string appCP = settingsProvider.GetValueOrDefault("AuthSettingsProvider.AppControlPlane", (string)null);
            Token.ApplicationControlPlane = string.IsNullOrWhiteSpace(appCP) ? null : appCP;

            string apiCP = settingsProvider.GetValueOrDefault("AuthSettingsProvider.ApiControlPlane", (string)null);
            Token.ApiControlPlane = string.IsNullOrWhiteSpace(apiCP) ? null : apiCP;

            // MigrationHelper.MigrateAuthSettings writes this key, and it is dropped here. The
            // removal only reaches storage once Save is later called.
            if (settingsProvider.Keys.Contains("AuthSettingsProvider.UserName"))
            {
                settingsProvider.Remove("AuthSettingsProvider.UserName");
            }

            if (settingsProvider.Keys.Contains("AuthSettingsProvider.AccessToken"))
            {
                // The encrypted read is tried first, and the plain stored value is used when it
                // returns null.
                Token.AccessToken = settingsProvider.GetEncryptedString("AuthSettingsProvider.AccessToken") ?? settingsProvider.GetValueOrDefault("AuthSettingsProvider.AccessToken", (string)null);
            }

            if (settingsProvider.Keys.Contains("AuthSettingsProvider.RefreshToken"))
            {
                Token.RefreshToken = settingsProvider.GetEncryptedString("AuthSettingsProvider.RefreshToken") ?? settingsProvider.GetValueOrDefault("AuthSettingsProvider.RefreshToken", (string)null);
            }

            if (settingsProvider.Keys.Contains("AuthSettingsProvider.TokenExpiration"))
            {
                Token.ExpirationDate = settingsProvider.GetValueOrDefault("AuthSettingsProvider.TokenExpiration", new Boxed<DateTimeOffset>(DateTimeOffset.MinValue)).Value;
            }

            if (settingsProvider.Keys.Contains("AuthSettingsProvider.OAuthTokenSource"))
            {
                OAuthTokenSource = (OAuthTokenSource)settingsProvider.GetValueOrDefault<Boxed<OAuthTokenSource>>("AuthSettingsProvider.OAuthTokenSource", null);
            }

            if (settingsProvider.Keys.Contains("AuthSettingsProvider.NetworkCredentials"))
            {
                NetworkCredentials = settingsProvider.GetValueOrDefault("AuthSettingsProvider.NetworkCredentials", (string)null);
            }
        }
    }
}
