/*
 * Runs a ShareFile API query against a connector folder's host and handles the authentication the
 * host asks for. TryExecuteAsync loops over two steps. The first step tries single sign-on: it
 * registers the Windows default network credentials for NTLM, Kerberos and Negotiate, then
 * executes with the Negotiate scheme. On a connector authentication challenge it moves to
 * prompting. The prompt runs through the delayed action service and window manager, saves the
 * first entered credential to credential storage, registers all entered credentials on the shared
 * client and re-executes with Basic, asking again after each rejected attempt until the query
 * succeeds or the dialog fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Mitero.Auth.Credentials;
using Mitero.Exceptions;
using Mitero.Services;

using ShareFile.Api.Client;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Models;
using Tidbits;

namespace Mitero.Auth.Connector
{
    public class ConnectorAuthService : IConnectorAuthService
    {
        const string LogPrefix = "[ConnectorAuthService]";
        /// <summary>
        /// Windows-integrated schemes: the SSO step registers default credentials for each, and a
        /// rejected Basic login clears them for the host.
        /// </summary>
        static readonly string[] NetworkAuthTypes = { "NTLM", "Kerberos", "Negotiate" };

        readonly IShareFileClient shareFileClient;
        readonly IWindowManager windowManager;
        readonly ICredentialStorageProvider credentialStorageProvider;
        readonly IDelayedActionService delayedActionService;
        readonly ILoggingService loggingService;

        public ConnectorAuthService(IShareFileClient shareFileClient, IWindowManager windowManager, ICredentialStorageProvider credentialStorageProvider, IDelayedActionService delayedActionService, ILoggingService loggingService)
        {
            this.shareFileClient = shareFileClient;
            this.windowManager = windowManager;
            this.credentialStorageProvider = credentialStorageProvider;
            this.delayedActionService = delayedActionService;
            this.loggingService = loggingService;
        }

        /// <summary>
        /// States of TryExecuteAsync's loop; it starts at SSO and, once at Prompt, never goes back.
        /// </summary>
        enum AuthenticationStep
        {
            SSO,
            Prompt
        }

        /// <summary>
        /// Returns the query's result or throws. Cancellation is checked at the top of every pass
        /// and before the Basic execution but is not passed to ExecuteAsync. Exceptions other than
        /// the three caught types propagate unchanged.
        /// </summary>
        public async Task<T> TryExecuteAsync<T>(IQuery<T> query, Folder folder, CancellationToken token = default(CancellationToken)) where T : ODataObject
        {
            AuthenticationStep step = AuthenticationStep.SSO;
            Uri hostUri = folder.GetHostUri();
            IEnumerable<SfNetworkCredential> credentials = null;

            for (; ; )
            {
                token.ThrowIfCancellationRequested();
                loggingService.Trace($"{LogPrefix} {Unqualified.Me} IQuery={query.GetType().FullName}, HostUri={hostUri.Host}, SecurityScheme={folder.Capabilities.SecurityScheme}, Step={step}");
                try
                {
                    switch (step)
                    {
                        case AuthenticationStep.SSO:
                            // Added before the Negotiate attempt so the client can answer the
                            // challenge as the signed-in Windows user; a scheme that already has a
                            // credential for the host keeps it.
                            AddDomainCredentials(hostUri);
                            string scheme = folder.Capabilities.SecurityScheme;
                            // Goes straight to Prompt only when the folder requires Negotiate and
                            // the host's provider has no SSO support; for any other scheme the
                            // Negotiate attempt is still made.
                            if (!(scheme == Negotiate.SchemeName && !IsSsoSupported(hostUri)))
                            {
                                T result = await query.WithAuthentication(Negotiate.SchemeName).ExecuteAsync();

                                // A Negotiate success on a supported provider switches the global
                                // SSO mode to Active; when it is already Active nothing changes.
                                if (scheme == Negotiate.SchemeName && AuthService.SsoMode != SsoMode.Active && IsSsoSupported(hostUri))
                                    AuthService.SetSsoMode(SsoMode.Active);

                                return result;
                            }
                            step = AuthenticationStep.Prompt;
                            break;

                        case AuthenticationStep.Prompt:
                            // The server's challenge headers are handed to the dialog together
                            // with the host and connector name.
                            var authenticationResponse = await PromptForAuthentication(hostUri, folder.GetConnectorName(), query.GetAuthenticationChallenge().Select(h => new AuthenticationHeader(h.Scheme, h.Parameter)));
                            var dialogResult = authenticationResponse.Result;
                            credentials = authenticationResponse.Credentials;

                            // Cancel, a null list or an empty list all end the loop with a login
                            // failure instead of prompting again.
                            if (!(dialogResult == DialogResult.OK && credentials != null && credentials.Any()))
                                throw new NetworkAuthenticationException(Properties.Resources.Auth_FailedToLogIn);

                            // Only the first credential is persisted, replacing any stored one
                            // with the same host authority and authentication type.
                            credentialStorageProvider.StoreNetworkCredential(credentials.First());

                            foreach (var c in credentials)
                            {
                                loggingService.Debug(string.Format("{0} Adding user credentials (domain={1}, authType={2}, username={3})",
                                    LogPrefix,
                                    c.ResourceUri.Host,
                                    c.AuthenticationType,
                                    c.UserName));

                                shareFileClient.AddCredentials(c.ResourceUri, c.AuthenticationType, new NetworkCredential(c.UserName, c.SecurePassword, c.Domain));
                            }
                            token.ThrowIfCancellationRequested();
                            loggingService.Trace($"{LogPrefix} {Unqualified.Me} return query.WithAuthentication(Basic.SchemeName);");
                            // If this Basic attempt raises
                            // ConnectorAuthenticationRequiredException, the catch below sets
                            // Prompt again, so rejected credentials lead to another prompt.
                            return await query.WithAuthentication(Basic.SchemeName).ExecuteAsync();
                    }
                }
                catch (ConnectorAuthenticationRequiredException connectorAuthenticationRequiredException)
                {
                    // Handling depends on the folder's scheme, not on which step failed. For
                    // Basic, the host's NTLM, Kerberos and Negotiate credentials, including the
                    // defaults added in the SSO step, are removed first. Any other scheme goes
                    // straight to Prompt, logging only for Negotiate.
                    string scheme = folder.Capabilities.SecurityScheme;

                    switch (scheme)
                    {
                        case Negotiate.SchemeName:
                            loggingService.Debug($"{LogPrefix} Error authenticating using SSO for Connector auth, prompting user for credentials. Exception: {connectorAuthenticationRequiredException}");
                            break;
                        case Basic.SchemeName:
                            loggingService.Debug($"{LogPrefix} Error authenticating using Basic for Connector auth, removing credentials for NTLM and prompting user for credentials. Exception: {connectorAuthenticationRequiredException}");
                            RemoveCredentials(hostUri, NetworkAuthTypes);
                            break;
                    }

                    step = AuthenticationStep.Prompt;
                }
                catch (UnauthorizedAccessException unauthorizedAccessException)
                {
                    // Logged and rethrown unchanged rather than turned into a prompt.
                    this.loggingService.Error(unauthorizedAccessException, "UnauthorizedAccessException when Logging into Connector");
                    throw;
                }
                catch (NoConnectorAuthenticationChallengeException noConnectorAuthenticationChallengeException)
                {
                    loggingService.Debug($"{LogPrefix} {Unqualified.Me} {noConnectorAuthenticationChallengeException.GetType().FullName} thrown. Exception: {noConnectorAuthenticationChallengeException}");
                    // Reported as the same generic login failure used for a cancelled prompt.
                    throw new NetworkAuthenticationException(Properties.Resources.Auth_FailedToLogIn);
                }
            }
        }

        public Task<AccountUser> GetConnectorResultForLogin(AccountUser user)
        {
            // The user read at sign-in already carries the connector authorization of the account.
            return Task.FromResult(user);
        }

        /// <summary>
        /// Removes the client's credential for each listed scheme on the given host.
        /// </summary>
        void RemoveCredentials(Uri hostUri, IEnumerable<string> schemes)
        {
            foreach (string scheme in schemes)
                shareFileClient.RemoveCredentials(hostUri, scheme);
        }

        bool IsSsoSupported(Uri domainUri)
        {
            // SSO support is decided by the provider name the client derives from the host, looked
            // up in the supported-providers list.
            string provider = ShareFileClient.GetProvider(domainUri);
            return Providers.SsoSupportedProviders.Contains(provider);
        }

        void AddDomainCredentials(Uri domainUri)
        {
            // Each scheme is checked separately, so a credential already registered for one scheme
            // is not replaced by the default one.
            foreach (string authType in NetworkAuthTypes)
            {
                if (shareFileClient.GetCredential(domainUri, authType) == null)
                {
                    loggingService.Debug(string.Format("{0} Adding default network credentials (domain={1}, authType={2})", LogPrefix, domainUri, authType));
                    shareFileClient.AddCredentials(domainUri, authType, CredentialCache.DefaultNetworkCredentials);
                }
            }
        }

        /// <summary>
        /// Carries both dialog outputs back from an async method, which cannot declare out
        /// parameters.
        /// </summary>
        private class AuthenticationPromptResponse
        {
            public DialogResult Result { get; set; }
            public IEnumerable<SfNetworkCredential> Credentials { get; set; }
        }

        private async Task<AuthenticationPromptResponse> PromptForAuthentication(Uri hostUri, string connectorName, IEnumerable<AuthenticationHeader> authenticationHeaders)
        {
            // These defaults remain if the callback never assigns them, and TryExecuteAsync then
            // treats the outcome as a failed login.
            DialogResult result = DialogResult.Cancel;
            IEnumerable<SfNetworkCredential> credentials = null;
            // The dialog's out argument is written into the captured local so the credentials are
            // still available after the callback returns.
            await delayedActionService.ExecuteAsync(() =>
            {
                result = windowManager.ShowConnectorAuthenticationHost(hostUri, connectorName, authenticationHeaders, out credentials);
            });

            return new AuthenticationPromptResponse() { Result = result, Credentials = credentials };
        }
    }
}
