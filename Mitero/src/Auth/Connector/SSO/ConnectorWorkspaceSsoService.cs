/*
 * Adds or removes the SSO client capability on the shared ShareFile client's configuration, and
 * runs a connector single sign-on exchange through that client. LoadAsync checks the account
 * capabilities and, if they allow it, puts SSO into the capability set of every provider in
 * Providers.SsoSupportedProviders; it then marks the service loaded. Unload strips SSO back out,
 * and TryAuthenticateAsync does nothing unless the service is loaded. Authentication takes a DS
 * auth context from the token provider and the stored access token from settings, and sends them
 * as a connector SSO request. It then exchanges the returned result against a provider-specific
 * endpoint on the given host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Mitero.Auth.WorkspaceSSO;
using Mitero.Services;
using Mitero.Services.Capabilities;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Extensions;

namespace Mitero.Auth.Connector.SSO
{
    public class ConnectorWorkspaceSsoService : IConnectorWorkspaceSsoService
    {
        private const string LogPrefix = "[ConnectorWorkspaceSsoService]";

        private readonly IInternalShareFileClient shareFileClient;
        private readonly IWorkspaceSsoTokenProvider workspaceSsoTokenProvider;
        private readonly ISettingsProvider settingsProvider;
        private readonly ICapabilityService capabilityService;
        private readonly ILoggingService loggingService;

        /// <summary>
        /// Set by LoadAsync and cleared by Unload. TryAuthenticateAsync refuses to run while it is
        /// false, and Unload only logs when it is already false.
        /// </summary>
        private bool isLoaded;

        public ConnectorWorkspaceSsoService(
            IInternalShareFileClient shareFileClient,
            IWorkspaceSsoTokenProvider workspaceSsoTokenProvider,
            ISettingsProvider settingsProvider,
            ICapabilityService capabilityService,
            ILoggingService loggingService)
        {
            this.shareFileClient = shareFileClient;
            this.workspaceSsoTokenProvider = workspaceSsoTokenProvider;
            this.settingsProvider = settingsProvider;
            this.capabilityService = capabilityService;
            this.loggingService = loggingService;
        }

        public async Task LoadAsync()
        {
            var capabilities = await capabilityService.GetAccountCapabilitiesAsync();

            // When the account lacks this capability no provider is changed, yet isLoaded still
            // becomes true below, so TryAuthenticateAsync will still attempt authentication.
            if (capabilities.SupportsAthenaSSO())
            {
                // The map may be unset on the client configuration; creating it here lets the
                // indexer assignment below work for every provider.
                if (shareFileClient.Configuration.ClientCapabilities == null)
                {
                    shareFileClient.Configuration.ClientCapabilities = new Dictionary<string, IEnumerable<ShareFile.Api.Client.Models.ClientCapability>>();
                }

                foreach (var provider in Providers.SsoSupportedProviders)
                {
                    ICollection<ShareFile.Api.Client.Models.ClientCapability> clientCapabilities;

                    // Existing capabilities for the provider are kept because the new set is their
                    // union with SSO. Being a HashSet, it holds one SSO entry even if LoadAsync
                    // runs twice.
                    if (shareFileClient.Configuration.ClientCapabilities.TryGetValue(provider, out var enumerableCapabilities))
                    {
                        clientCapabilities = new HashSet<ShareFile.Api.Client.Models.ClientCapability>(enumerableCapabilities.Concat(new HashSet<ShareFile.Api.Client.Models.ClientCapability>() { ShareFile.Api.Client.Models.ClientCapability.SSO }));
                    }
                    else
                    {
                        clientCapabilities = new HashSet<ShareFile.Api.Client.Models.ClientCapability>() { ShareFile.Api.Client.Models.ClientCapability.SSO };
                    }

                    // The entry is replaced with a new set rather than modified, so the enumerable
                    // previously stored under the key is left untouched.
                    shareFileClient.Configuration.ClientCapabilities[provider] = clientCapabilities;
                }
            }

            loggingService.Info($"{LogPrefix} Loaded.");
            isLoaded = true;
        }

        public void Unload()
        {
            if (!isLoaded)
            {
                loggingService.Info($"{LogPrefix} Service not loaded, can't unload.");
                return;
            }

            // isLoaded is still cleared here, so the service counts as unloaded even though no
            // capability was removed.
            if (shareFileClient.Configuration.ClientCapabilities == null)
            {
                loggingService.Error($"{LogPrefix} Unable to unload, ClientCapabilities is null.");
                isLoaded = false;
                return;
            }

            foreach (var provider in Providers.SsoSupportedProviders)
            {
                // Providers with no entry are skipped. A provider whose only capability was SSO
                // keeps its key with an empty set, so {SSO} becomes {}.
                if (shareFileClient.Configuration.ClientCapabilities.TryGetValue(provider, out var enumerableCapabilities))
                {
                    var clientCapabilities = new HashSet<ShareFile.Api.Client.Models.ClientCapability>(enumerableCapabilities.Where(c => c != ShareFile.Api.Client.Models.ClientCapability.SSO));
                    shareFileClient.Configuration.ClientCapabilities[provider] = clientCapabilities;
                }
            }

            loggingService.Info($"{LogPrefix} Unloaded.");
            isLoaded = false;
        }

        public async Task<bool> TryAuthenticateAsync(string provider, Uri hostUri)
        {
            if (!isLoaded)
            {
                loggingService.Info($"{LogPrefix} Not loaded, not attempting authentication.");
                return false;
            }

            loggingService.Info($"{LogPrefix} Attempting Workspace SSO connector authentication.");

            try
            {
                var dsAuthContext = await workspaceSsoTokenProvider.GetDsAuthContextAsync();

                var token = settingsProvider.AuthSettings.Token;

                // Either missing piece ends the attempt with false and without logging.
                if (dsAuthContext == null || token == null)
                {
                    return false;
                }

                var query = shareFileClient.ConnectorSSO.Create(dsAuthContext);
                // The header carries the access token already saved in AuthSettings, not anything
                // taken from dsAuthContext.
                query.AddHeader("Authorization", $"Bearer {token.AccessToken}");

                var ssoResult = await query.ExecuteAsync();

                // A null result, or one without an EncryptionKey, counts as failure, and the
                // ticket exchange below is not attempted.
                if (ssoResult?.EncryptionKey == null)
                {
                    return false;
                }

                await shareFileClient.ConnectorSSO.ExchangeCwcTicket(ssoResult).WithBaseUri(new Uri($"https://{hostUri.Host}/{provider}/v3")).ExecuteAsync();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the token provider or either request, including one from a
                // null hostUri, lands here and is reported to the caller only as false.
                loggingService.Error(ex, $"{LogPrefix} Connector SSO failed.");
                return false;
            }
        }
    }
}
