/*
 * Obtains an OAuth token by trying sign-in methods in a fixed order: VDA SSO, only when the
 * registry reports a VDA environment, then SAML SSO, then the WebPop flow. The first non-null
 * token is returned, and the method that produced it is written to AuthSettings.OAuthTokenSource.
 * When all of them fail, the source is reset to Unknown and null is returned. Only WebPop
 * exceptions are handled here; exceptions from the VDA or SAML providers propagate to the caller.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Mitero.Auth.SAML;
using Mitero.Auth.VdaSSO;
using Mitero.Auth.WebPop;
using Mitero.Enums;
using Mitero.Messages;
using Mitero.Services;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth
{
    public class OAuthTokenProvider : IOAuthTokenProvider
    {
        const string LogPrefix = "[OAuthTokenProvider]";

        readonly IVdaSsoTokenProvider vdaSsoTokenProvider;
        readonly ISamlAuthTokenProvider samlAuthTokenProvider;
        readonly IWebPopAuthTokenProvider webPopAuthTokenProvider;
        readonly ISettingsProvider settingsProvider;
        readonly ILoggingService loggingService;
        readonly IRegistryService registryService;

        public OAuthTokenProvider(
            IVdaSsoTokenProvider vdaSsoTokenProvider,
            ISamlAuthTokenProvider samlAuthTokenProvider,
            IWebPopAuthTokenProvider webPopAuthTokenProvider,
            ISettingsProvider settingsProvider,
            ILoggingService loggingService,
            IRegistryService registryService
            )
        {
            this.vdaSsoTokenProvider = vdaSsoTokenProvider;
            this.samlAuthTokenProvider = samlAuthTokenProvider;
            this.webPopAuthTokenProvider = webPopAuthTokenProvider;
            this.settingsProvider = settingsProvider;
            this.loggingService = loggingService;
            this.registryService = registryService;
        }

        public async Task<OAuthToken> GetOAuthToken()
        {
            loggingService.Info($"{LogPrefix} Trying to get OAuth token using SSO authentication.");

            OAuthToken result = null;

            // VDA/VMware/Obrotro Secure Hub doesn't work with HTTP listeners.
            // It does work with VDA SSO which connects to their own COM object.
            if (registryService.IsVdaEnvironment)
            {
                loggingService.Info($"{LogPrefix} Detected VDA environment, attempting VDA SSO.");
                // Passes tryLoadFromFile: false to the VDA provider. A null result falls through
                // to SAML instead of ending the attempt.
                result = await vdaSsoTokenProvider.GetOAuthToken(tryLoadFromFile: false);
                if (result != null)
                {
                    loggingService.Info($"{LogPrefix} Obtained OAuth token with VDA SSO.");
                    settingsProvider.AuthSettings.OAuthTokenSource = OAuthTokenSource.VdaSso;
                    return result;
                }
            }

            loggingService.Info($"{LogPrefix} Attempting SAML SSO.");
            result = await samlAuthTokenProvider.GetOAuthToken().ConfigureAwait(false);
            if (result != null)
            {
                loggingService.Info($"{LogPrefix} Obtained OAuth token with SAML SSO.");
                settingsProvider.AuthSettings.OAuthTokenSource = OAuthTokenSource.SamlIntegrated;
                return result;
            }

            loggingService.Info($"{LogPrefix} Attempting WebPop authentication.");
            try
            {
                // A null result with no exception skips the catches and drops to the shared
                // failure path below.
                result = await webPopAuthTokenProvider.GetOAuthToken().ConfigureAwait(false);

                if (result != null)
                {
                    loggingService.Info($"{LogPrefix} Obtained OAuth token with web pop.");
                    settingsProvider.AuthSettings.OAuthTokenSource = OAuthTokenSource.WebPop;
                    return result;
                }
            }
            catch (WebPopCanceledException)
            {
                // A cancel is only logged at Info level. Unlike other WebPop failures, it sends no
                // error notification to the user.
                loggingService.Info($"{LogPrefix} User canceled web pop.");
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Web pop authentication failed.");

                // Logs the name, version and location of each loaded non-dynamic assembly at Debug
                // level next to the failure. Dynamic assemblies are filtered out because reading
                // Location on one throws.
                foreach (var assemblyInfo in AppDomain.CurrentDomain?.GetAssemblies().Where(p => !p.IsDynamic))
                {
                    // Warning, both Name and Version can be null. So just toString the object for logging.
                    var assemblyName = assemblyInfo.GetName();
                    loggingService.Debug($"Name={assemblyName?.Name} Version={assemblyName?.Version} Location={assemblyInfo.Location}");
                }

                // Sends a localized login error to the Explorer window, with the exception message
                // as support detail. Execution still continues to the failure path and returns
                // null.
                Messenger.Current.Send(new DisplayErrorNotificationMessage()
                {
                    UserMessage = Localization.Localized.LoginError,
                    SupportMessage = ex.Message,
                    Window = OutlookWindowType.Explorer
                });
            }

            loggingService.Error($"{LogPrefix} Unable to obtain OAuth token.");
            // Unknown overwrites any source recorded by an earlier sign-in, so a failed attempt
            // leaves no stale value.
            settingsProvider.AuthSettings.OAuthTokenSource = OAuthTokenSource.Unknown;
            return null;
        }
    }
}
