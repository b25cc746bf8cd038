/*
 * Wraps each ShareFile API query with token handling. Before a call it refreshes the Bearer token
 * if it is near expiry. If the call then fails authentication against this client's own server, it
 * refreshes once and retries. The CurrentToken over this client and the OAuthTokenRefresher built
 * from it share that token state, so concurrent calls wait on a single refresh. Queries run
 * through a RequestProvider from the ShareFile internal assembly, created by reflection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Mitero.Exceptions;
using Mitero.Services;
using Mitero.Services.Connection;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Credentials;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Requests.Providers;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using ILoginService = Mitero.Services.ILoginService;

namespace Mitero.Auth
{
    public class ShareFileDataClient : InternalShareFileClient
    {
        const string LogPrefix = "[ShareFileDataClient]";

        readonly CurrentToken currentToken;
        readonly IRequestProvider asyncRequestProvider;
        readonly OAuthTokenRefresher tokenRefresher;
        readonly ILoggingService loggingService;
        readonly IStorageExceededExceptionDecider storageExceededExceptionDecider;

        public IConnectionService ConnectionService { get; }
        public bool IsOnline { get; private set; }


        public ShareFileDataClient(string baseUri, global::ShareFile.Api.Client.Configuration configuration, IConnectionService connectionService) : base(baseUri, configuration)
        {
            this.ConnectionService = connectionService;
            this.ConnectionService.ConnectionChanged += ConnectionChanged;
            currentToken = new CurrentToken(this);
            asyncRequestProvider = GetAsyncRequestProvider(this);
            tokenRefresher = new OAuthTokenRefresher(currentToken);
            this.loggingService = ServiceLocator.Current.GetInstance<ILoggingService>();
            this.storageExceededExceptionDecider = ServiceLocator.Current.GetInstance<IStorageExceededExceptionDecider>();
        }

        /// <summary>
        /// When the connection returns, the saved proxy configuration is applied to Configuration.
        /// If reading it fails, the error is logged and IsOnline is still updated.
        /// </summary>
        private void ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (e.IsConnected) {
                try {
                    Configuration.ProxyConfiguration = new JalvaRa.Network.ProxyConfiguration().GetProxyFromSavedConfig();
                } catch (System.Exception ex) {
                    this.loggingService.Error(ex, $"{LogPrefix} Error retrieving proxy config");
                }
            }
            this.IsOnline = e.IsConnected;
        }

        public override async Task ExecuteAsync(IQuery query, CancellationToken token = default)
        {
            await Execute(() => this.asyncRequestProvider.ExecuteAsync(query, token));
        }

        public override async Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = default)
        {
            T result = default;

            // Execute accepts only a Func<Task>, so the lambda stores the query result in the
            // captured local. It keeps the value from the attempt that succeeded; if an exception
            // escapes, the return is never reached.
            await Execute(async () => result = await this.asyncRequestProvider.ExecuteAsync(query, token)).ConfigureAwait(false);

            return result;
        }

        IRequestProvider GetAsyncRequestProvider(ShareFileDataClient shareFileDataClient)
        {
            // Loads RequestProvider by assembly-qualified name. The true argument makes a missing
            // type throw rather than return null, which makes the constructor fail.
            var type = Type.GetType($"ShareFile.Api.Client.Requests.Providers.RequestProvider, ShareFile.Api.Client.Internal", true);
            var ci = type.GetConstructor(new Type[] { typeof(ShareFileClient) });

            return (IRequestProvider)ci.Invoke(new object[] { shareFileDataClient });
        }

        /// <summary>
        /// attempts starts at 1 and the loop runs while it is at least 0, so the call runs at most
        /// twice. Example: the first call fails authentication with attempts at 1, the refresh
        /// succeeds, attempts drops to 0 and the call runs again. A second authentication failure
        /// then sees attempts &lt;= 0 and rethrows.
        /// </summary>
        async Task Execute(Func<Task> apiCall)
        {
            await TryRefreshIfExpired().ConfigureAwait(false);

            int attempts = 1;
            while (attempts >= 0)
            {
                // The token is read before each attempt so that a failure is tied to the token
                // actually used. Without a token, authentication failures match no catch and
                // propagate unchanged.
                bool tokenExists = currentToken.TryGet(out OAuthToken token);

                try
                {
                    await apiCall().ConfigureAwait(false);
                    break;
                }
                catch (Exception ex) when (IsShareFileAuthenticationFailure(ex) && tokenExists)
                {
                    var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
                    // If we're not logged in or no retry remains, we don't want to keep retrying.
                    if (!loginService.LoggedIn || attempts <= 0)
                    {
                        throw;
                    }

                    loggingService.Error($"{LogPrefix} Detected revoked or expired token, attempting refresh to recover, {attempts} attempts remaining.");

                    // False means the refresh threw. The user is then logged out, and
                    // TokenRevokedOrExpiredException replaces the original error.
                    if (await TryRecoverFromAuthFailure(token).ConfigureAwait(false))
                    {
                        loggingService.Info($"{LogPrefix} Refresh successful, retrying API call.");
                    }
                    else
                    {
                        // The current in-memory token is unable to recover, so attempt to log back in.
                        loggingService.Error($"{LogPrefix} Unable to recover with existing token, logging out.");
                        loginService.LogOut();

                        throw new TokenRevokedOrExpiredException();
                    }
                }
                catch(Exception ex) when (storageExceededExceptionDecider.IsStorageExceededException(ex))
                {
                    // Queries account disk space to learn whether storage enforcement is on,
                    // treating a null EnforceStorageUsage as false. It stores that status before
                    // rethrowing the original exception.
                    DiskSpace diskSpace = await this.Accounts.GetDiskSpace().ExecuteAsync();
                    bool isAccountStorageEnforcement = diskSpace.EnforceStorageUsage ?? false;
                    var storageEnforcementService = ServiceLocator.Current.GetInstance<IAccountStorageEnforcementService>();
                    storageEnforcementService.UpdateAccountStorageEnforcementStatus(isAccountStorageEnforcement);
                    if (storageEnforcementService.IsAccountStorageEnforcement)
                    {
                        Configuration.Logger?.Warn(ex, "account storage limit is exceeded");
                    }
                    // we don't want attempts to refresh token when StorageExceeded error
                    throw;
                }
                token = null;

                attempts--;
            }
        }

        /// <summary>
        /// Determines if this exception is caused by authentication failures against the currently logged in account.
        /// </summary>
        private bool IsShareFileAuthenticationFailure(Exception ex)
        {
            // Only a WebAuthenticationException whose request URI has the same scheme, host and
            // port as BaseUri counts, compared case-insensitively. Failures from other servers do
            // not trigger a refresh.
            return ex is WebAuthenticationException webAuthEx
                   && Uri.Compare(webAuthEx.RequestUri, this.BaseUri, UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// A refresh runs only if the current token still carries the failed access token. If
        /// another call has already replaced it, nothing runs and true is returned, so the retry
        /// uses the newer token.
        /// </summary>
        private async Task<bool> TryRecoverFromAuthFailure(OAuthToken failedToken)
        {
            try
            {
                await this.tokenRefresher.RefreshAfterAuthFailure(failedToken).ConfigureAwait(false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts a refresh operation if the token is considered expired, otherwise does nothing.
        /// </summary>
        /// <returns></returns>
        private Task TryRefreshIfExpired()
        {
            // Only exceptions thrown while checking or starting the refresh are caught here. A
            // refresh task that faults later surfaces when Execute awaits it.
            try
            {
                return this.tokenRefresher.RefreshIfExpired();
            }
            catch
            {
                return Task.CompletedTask;
            }
        }
    }
}
