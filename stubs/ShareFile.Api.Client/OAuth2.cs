// Stands in for the cloud API client (ShareFile.Api.Client): OAuth2 tokens, responses and the token service.
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Web;
using ShareFile.Api.Client.Requests;

namespace ShareFile.Api.Client.Security.Authentication.OAuth2
{
    public interface IOAuthResponse
    {
    }

    public class OAuthResponseBase : IOAuthResponse
    {
        public string Subdomain { get; set; }
        public string ApiControlPlane { get; set; }
        public string ApplicationControlPlane { get; set; }
        /// <summary>True when the token was replaced because it had expired.</summary>
        public bool RefreshedAsExpired { get; set; }
    }

    public class OAuthToken : OAuthResponseBase
    {
        long expiresIn;

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }

        /// <summary>Lifetime in seconds; setting it also sets ExpirationDate from now.</summary>
        public long ExpiresIn
        {
            get => expiresIn;
            set
            {
                expiresIn = value;
                ExpirationDate = DateTimeOffset.Now.AddSeconds(value);
            }
        }

        public DateTimeOffset ExpirationDate { get; set; }
    }

    public class OAuthAuthorizationCode : OAuthResponseBase
    {
        public string Code { get; set; }
    }

    public class OAuthError : OAuthResponseBase
    {
        public string Error { get; set; }
        public string ErrorDescription { get; set; }
    }

    public class OAuthErrorException : Exception
    {
        public OAuthErrorException(OAuthError error) : base(error.ErrorDescription ?? error.Error)
        {
            Error = error;
        }

        public OAuthError Error { get; }
    }

    public interface IOAuthService
    {
        Task<OAuthToken> ExchangeAuthorizationCodeAsync(OAuthAuthorizationCode code);
        Task<OAuthToken> RefreshOAuthTokenAsync(OAuthToken token);
        Task<OAuthToken> RefreshTokenIfExpiredAsync(OAuthToken token);
        Task<OAuthToken> ExchangeSamlAssertionAsync(string samlAssertion, string subdomain, string applicationControlPlane);
    }

    /// <summary>
    /// Gets and refreshes tokens through the client's token endpoint ("OAuth" queries).
    /// </summary>
    public class OAuthService : IOAuthService
    {
        readonly IShareFileClient client;

        public OAuthService(IShareFileClient client, string clientId, string clientSecret)
        {
            this.client = client;
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        public string ClientId { get; }
        public string ClientSecret { get; }

        /// <summary>Tokens within this margin of their expiry are refreshed.</summary>
        static readonly TimeSpan ExpirationMargin = TimeSpan.FromMinutes(5);

        public Task<OAuthToken> ExchangeAuthorizationCodeAsync(OAuthAuthorizationCode code) =>
            TokenQuery("authorization_code", code.Code, code).ExecuteAsync();

        public Task<OAuthToken> RefreshOAuthTokenAsync(OAuthToken token) =>
            TokenQuery("refresh_token", token.RefreshToken, token).ExecuteAsync();

        public Task<OAuthToken> ExchangeSamlAssertionAsync(string samlAssertion, string subdomain, string applicationControlPlane) =>
            TokenQuery("saml2_bearer", samlAssertion, new OAuthResponseBase { Subdomain = subdomain, ApplicationControlPlane = applicationControlPlane }).ExecuteAsync();

        public async Task<OAuthToken> RefreshTokenIfExpiredAsync(OAuthToken token)
        {
            if (token.ExpirationDate - DateTimeOffset.Now > ExpirationMargin)
            {
                return token;
            }
            var refreshed = await RefreshOAuthTokenAsync(token).ConfigureAwait(false);
            refreshed.RefreshedAsExpired = true;
            return refreshed;
        }

        /// <summary>
        /// The token request in this stub sends the client id but never the client secret, although
        /// the constructor stores it, unlike the library, whose token requests pass the client
        /// secret along with the client id.
        /// </summary>
        Query<OAuthToken> TokenQuery(string grantType, string grant, OAuthResponseBase source)
        {
            var query = new Query<OAuthToken>(client, "OAuth", "Token") { Body = source };
            query.QueryString("grant_type", grantType)
                 .QueryString("grant", grant)
                 .QueryString("client_id", ClientId);
            return query;
        }
    }

    /// <summary>
    /// Watches the redirects of a sign-in page: the flow is complete once the browser is sent to
    /// the completion address, which carries either a code or an error.
    /// </summary>
    public class OAuth2AuthenticationHelper
    {
        readonly Uri completionUri;

        public OAuth2AuthenticationHelper(Uri completionUri)
        {
            this.completionUri = completionUri;
        }

        public bool IsComplete(Uri navigationUri, out IOAuthResponse response)
        {
            response = null;
            if (navigationUri == null
                || !string.Equals(navigationUri.GetLeftPart(UriPartial.Path), completionUri.GetLeftPart(UriPartial.Path), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            NameValueCollection query = HttpUtility.ParseQueryString(navigationUri.Query);
            if (query["error"] != null)
            {
                response = new OAuthError { Error = query["error"], ErrorDescription = query["error_description"] };
                return true;
            }
            if (query["code"] != null)
            {
                response = new OAuthAuthorizationCode
                {
                    Code = query["code"],
                    Subdomain = query["subdomain"],
                    ApiControlPlane = query["apicp"],
                    ApplicationControlPlane = query["appcp"],
                };
                return true;
            }
            return false;
        }
    }
}

namespace ShareFile.Api.Client.Credentials
{
    using System.Net;
    using ShareFile.Api.Client.Security.Authentication.OAuth2;

    /// <summary>A bearer credential carrying the whole OAuth token.</summary>
    public class OAuth2Credential : NetworkCredential
    {
        public OAuth2Credential(OAuthToken token) : base(string.Empty, token?.AccessToken)
        {
            OAuthToken = token;
        }

        public OAuthToken OAuthToken { get; }
    }
}
