/*
 * Gets a token for the virtual-desktop SSO path. GetOAuthToken first asks the token storage for a
 * saved token and returns it while it is unexpired; otherwise it takes the session's handle from
 * IVdaSsoAuthentication and passes it to ExchangeAsync. ExchangeAsync reads the subdomain and API
 * control plane from the registry SSO settings, posts a form to that account's token endpoint, and
 * hands the JSON answer to ReadToken. Failures in the exchange end as a null token rather than an
 * exception, so callers test for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Mitero.Services;
using Newtonsoft.Json.Linq;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.VdaSSO
{
    /// <summary>
    /// Exchanges the session's SSO handle from the virtual desktop agent for an OAuth token at the
    /// account's token endpoint, or returns the stored token while it is unexpired.
    /// </summary>
    public class VdaSsoTokenProvider : IVdaSsoTokenProvider
    {
        const string LogPrefix = "[VdaSsoTokenProvider]";
        /// <summary>
        /// https://{subdomain}.{api control plane}/oauth/token, both from the SSO registry settings.
        /// </summary>
        const string TokenUrlFormat = "https://{0}.{1}/oauth/token";
        /// <summary>
        /// Sent as the grant_type field of the form posted to the token endpoint.
        /// </summary>
        const string GrantType = "vda_sso";

        readonly IVdaSsoAuthentication vdaSsoAuthentication;
        readonly IVdaSsoTokenStorageProvider vdaSsoTokenStorageProvider;
        readonly IHttpWebRequestService httpWebRequestService;
        readonly ILoggingService loggingService;
        readonly IRegistryService registryService;

        public VdaSsoTokenProvider(
            IVdaSsoAuthentication vdaSsoAuthentication,
            IVdaSsoTokenStorageProvider vdaSsoTokenStorageProvider,
            IHttpWebRequestService httpWebRequestService,
            ILoggingService loggingService)
        {
            this.vdaSsoAuthentication = vdaSsoAuthentication;
            this.vdaSsoTokenStorageProvider = vdaSsoTokenStorageProvider;
            this.httpWebRequestService = httpWebRequestService;
            this.loggingService = loggingService;
            // The token exchanger registers no registry service, so the SSO settings are read here.
            registryService = new RegistryService(loggingService);
        }

        /// <summary>
        /// Returns null when there is no handle, the endpoint refuses it or the exchange fails.
        /// </summary>
        public async Task<OAuthToken> GetOAuthToken(bool tryLoadFromFile = true)
        {
            // Passing false skips the saved token and always goes to the agent for a fresh handle.
            if (tryLoadFromFile)
            {
                OAuthToken stored = await vdaSsoTokenStorageProvider.LoadAsync().ConfigureAwait(false);
                // The check is strict, so a token whose expiry equals the current moment counts as
                // expired and a new exchange is made.
                if (stored != null && stored.ExpirationDate > DateTimeOffset.Now)
                {
                    loggingService.Info($"{LogPrefix} Using the stored VDA SSO token.");
                    return stored;
                }

                loggingService.Info($"{LogPrefix} No unexpired stored VDA SSO token.");
            }

            // A null handle object and an empty handle string both end here with null.
            ShareFileSsoHandle handle = await vdaSsoAuthentication.GetShareFileSsoHandle().ConfigureAwait(false);
            // VdaSsoAuthentication has logged why there is none.
            if (string.IsNullOrEmpty(handle?.Handle))
                return null;

            // Network failures without an HTTP answer, and an answer body that is not JSON,
            // surface as exceptions from ExchangeAsync and become null here.
            try
            {
                return await ExchangeAsync(handle).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to exchange the VDA SSO handle for an OAuth token.");
                return null;
            }
        }

        async Task<OAuthToken> ExchangeAsync(ShareFileSsoHandle handle)
        {
            SsoConfiguration sso = registryService.SsoConfiguration;
            // Both values are needed to build the endpoint URL, so either one missing stops the
            // exchange before any request is made.
            if (string.IsNullOrWhiteSpace(sso.Subdomain) || string.IsNullOrWhiteSpace(sso.ApiCP))
            {
                loggingService.Error($"{LogPrefix} The SSO settings name no subdomain or API control plane.");
                return null;
            }

            string url = string.Format(TokenUrlFormat, sso.Subdomain, sso.ApiCP);
            HttpWebRequest request = httpWebRequestService.CreateWebRequest(url);
            // No request is sent when the request service gives no request object.
            if (request == null)
                return null;

            var form = new Dictionary<string, string> { ["grant_type"] = GrantType, ["sso_handle"] = handle.Handle };
            // The lookup matches the API or app domain of the known control planes. An unknown
            // domain gives null, and the form then carries only the grant type and the handle.
            ShareFileControlPlane controlPlane = ShareFileControlPlanes.Values[sso.ApiCP];
            if (!string.IsNullOrEmpty(controlPlane?.ClientId))
            {
                form["client_id"] = controlPlane.ClientId;
                form["client_secret"] = controlPlane.ClientSecret;
            }

            // Values are escaped and a null value becomes empty. For example, the handle "a+b" is
            // sent as grant_type=vda_sso&sso_handle=a%2Bb.
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? ""))));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // The length is the UTF-8 byte count, not the character count, so multi-byte
            // characters in the handle are counted correctly.
            request.ContentLength = body.Length;

            loggingService.Info($"{LogPrefix} Exchanging the VDA SSO handle for an OAuth token at {url}.");
            try
            {
                // The request stream is disposed before the response is requested, so the full
                // body has been written when the request completes.
                using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                    await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);

                // A non-success HTTP status raises a WebException that carries the response, and
                // the filter below catches it. Exceptions without a response go up to
                // GetOAuthToken.
                using (WebResponse response = await request.GetResponseAsync().ConfigureAwait(false))
                    return ReadToken(JObject.Parse(ReadBody(response)), sso);
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // The endpoint refused the handle; its OAuth error says why.
                using (response)
                {
                    string error = ReadBody(response);
                    try
                    {
                        // For example, {"error":"invalid_grant","error_description":"expired"} is
                        // logged as "invalid_grant: expired". A body that is not JSON makes the
                        // parse throw, and the raw body is logged instead.
                        JObject json = JObject.Parse(error);
                        error = $"{json["error"]}: {json["error_description"]}";
                    }
                    catch (Exception) { }

                    loggingService.Error($"{LogPrefix} The token endpoint refused the VDA SSO handle ({(int)response.StatusCode}) {error}");
                    return null;
                }
            }
        }

        OAuthToken ReadToken(JObject json, SsoConfiguration sso)
        {
            // A missing or empty access_token makes the whole answer unusable, whatever else it
            // holds.
            var accessToken = (string)json["access_token"];
            if (string.IsNullOrEmpty(accessToken))
            {
                loggingService.Error($"{LogPrefix} The token endpoint's answer holds no access token.");
                return null;
            }

            // The account fields fall back to the registry SSO settings when the answer omits
            // them. A missing expires_in becomes 0, so the stored-token check in GetOAuthToken
            // treats the token as already expired.
            var token = new OAuthToken
            {
                AccessToken = accessToken,
                RefreshToken = (string)json["refresh_token"],
                TokenType = (string)json["token_type"],
                Subdomain = (string)json["subdomain"] ?? sso.Subdomain,
                ApiControlPlane = (string)json["apicp"] ?? sso.ApiCP,
                ApplicationControlPlane = (string)json["appcp"] ?? sso.AppCP,
                // Also sets ExpirationDate from now.
                ExpiresIn = (long?)json["expires_in"] ?? 0
            };
            loggingService.Info($"{LogPrefix} Obtained an OAuth token with VDA SSO for {token.Subdomain}.{token.ApiControlPlane}.");
            return token;
        }

        /// <summary>
        /// Disposing the reader also closes the response stream it wraps.
        /// </summary>
        static string ReadBody(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
