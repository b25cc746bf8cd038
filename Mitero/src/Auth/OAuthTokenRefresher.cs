using System;
using System.Threading.Tasks;
using Mitero.Extensions;
using Mitero.Services;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth
{
    /// <summary>
    /// Makes sure at most one token refresh runs at a time; concurrent callers share the same
    /// refresh task.
    /// </summary>
    public class OAuthTokenRefresher
    {
        const string LogPrefix = "[OAuthTokenRefresher]";

        readonly ILoggingService loggingService;

        readonly CurrentToken currentToken;

        Task inProgressRefresh;
        readonly object lockObject = new object();

        /// <summary>
        /// Proactively refresh when token is within X minutes of expiring.
        /// </summary>
        readonly TimeSpan almostExpiredInterval = TimeSpan.FromMinutes(5);

        public OAuthTokenRefresher(CurrentToken currentToken)
        {
            this.loggingService = ServiceLocator.Current.GetInstance<ILoggingService>();

            this.currentToken = currentToken;
        }

        /// <summary>
        ///  Refreshes the current token if it's almost or fully expired.
        /// </summary>
        /// <returns></returns>
        public Task RefreshIfExpired()
        {
            // Also true for a token already expired, since the difference is then negative.
            return GetOrStartRefreshIf(token => token.ExpirationDate - DateTimeOffset.Now < almostExpiredInterval);
        }

        /// <summary>
        ///  Refreshes the current token without checking if it's almost or fully expired.
        /// </summary>
        /// <param name="failedToken"></param>
        /// <returns></returns>
        public Task RefreshAfterAuthFailure(OAuthToken failedToken)
        {
            // Refreshes only if the current token is still the one that failed; if another caller
            // already replaced it, nothing is done.
            return GetOrStartRefreshIf(token => string.Equals(token.AccessToken, failedToken.AccessToken, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Starts or waits for a refresh operation for the current oauth token when the predicate returns true, otherwise returns without doing anything.
        /// </summary>
        /// <param name="shouldRefresh">Determines if a refresh should occur, given the current token.</param>
        /// <returns>A task that will finish after the current task or token has been refreshed.</returns>
        private Task GetOrStartRefreshIf(Predicate<OAuthToken> shouldRefresh)
        {
            OAuthToken token;
            lock (lockObject)
            {
                if (inProgressRefresh != null)
                {
                    // Callers arriving during a refresh wait on it and skip their own predicate.
                    return inProgressRefresh.ContinueAsync();
                }

                if (!currentToken.TryGet(out token))
                {
                    return Task.CompletedTask;
                }

                if (!shouldRefresh(token))
                {
                    return Task.CompletedTask;
                }

                // The field is set inside the lock so a second caller cannot start a parallel
                // refresh.
                inProgressRefresh = Task.Run(() => Refresh(token));
                return inProgressRefresh;
            }
        }

        async Task Refresh(OAuthToken oldToken)
        {
            try
            {
                loggingService.Debug($"{LogPrefix} Refresh start.");

                var oAuthService = Ioc.ServiceLocator.GetInstance<IOAuthServiceFactory>().GetInstance();

                OAuthToken token = await oAuthService.RefreshOAuthTokenAsync(oldToken).ConfigureAwait(false);

                // The new token goes to the client first, then is persisted to settings.
                currentToken.Set(token);
                
                var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
                settingsProvider.AuthSettings.Token = token;
                settingsProvider.AuthSettings.Save();

                loggingService.Debug($"{LogPrefix} Refresh end.");
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Refresh failed.");
                // Rethrown so waiting callers see the failure; finally still clears the task so a
                // later call can try again.
                throw;
            }
            finally
            {
                lock (lockObject)
                {
                    // Cleared under the same lock used to start a refresh.
                    inProgressRefresh = null;
                }
            }
        }
    }
}
