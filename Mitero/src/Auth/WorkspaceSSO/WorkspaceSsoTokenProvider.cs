/*
 * Gets sign-in material from the local workspace app client and reacts to its notifications. It
 * parses a secondary token and ShareFile data JSON into a DS auth context plus a subdomain and API
 * control plane. GetDsAuthContextAsync returns that context. GetOAuthTokenAsync also points the
 * shared ShareFile client at the derived host, exchanges the context for an OAuth token, and saves
 * the workspace user for later matching. After a successful workspace SSO login it listens for
 * workspace app notifications and retries the listener after errors. A workspace logoff or account
 * change becomes an application logout unless the logout started here.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Obrotro.Workspace.Client.SDK;
using GalaSoft.MvvmLight.Messaging;
using Mitero.Enums;
using Mitero.Messages;
using Mitero.Services;
using Newtonsoft.Json;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Security.Authentication.OAuth2;

namespace Mitero.Auth.WorkspaceSSO
{
    public class WorkspaceSsoTokenProvider : IWorkspaceSsoTokenProvider
    {
        private const string LogPrefix = "[WorkspaceSsoTokenProvider]";
        private readonly ICWAWorkspaceApp workspaceApp;
        private readonly IInternalShareFileClient shareFileClient;
        private readonly ILoggingService loggingService;

        /// <summary>
        /// Guarded by listeningLock. It records whether ListenNotification has been started, so
        /// HandleLoginFinishedMessage does not start it twice.
        /// </summary>
        private bool isListening;

        /// <summary>
        /// Guarded by logoutLock. It is set when a logout begins in this application, so that one
        /// following workspace logoff notification is swallowed by PerformLogOff.
        /// </summary>
        private bool isUserInitiatedLogout;
        /// <summary>
        /// Retry budget for restarting the listener after errors. It is set to 3 when listening
        /// starts and again after the budget runs out.
        /// </summary>
        private int listenRetryAttemptsRemaining;

        private readonly object listeningLock = new object();
        private readonly object logoutLock = new object();

        public WorkspaceSsoTokenProvider(ICWAWorkspaceApp workspaceApp, IInternalShareFileClient shareFileClient, ILoggingService loggingService)
        {
            this.workspaceApp = workspaceApp;
            this.shareFileClient = shareFileClient;
            this.loggingService = loggingService;

            workspaceApp.ListenerError += WorkspaceApp_ListenerError;
            workspaceApp.ReceiverAppExited += WorkspaceApp_ReceiverAppExited;
            workspaceApp.ReceiverLoggedOff += WorkspaceApp_ReceiverLoggedOff;
            workspaceApp.PrimaryAccountChanged += WorkspaceApp_PrimaryAccountChanged;

            // Listening is not started here; it begins only when a successful workspace SSO login
            // message arrives.
            Messenger.Current.Register<LoginFinishedMessage>(this, HandleLoginFinishedMessage);
        }

        public async Task<OAuthToken> GetOAuthTokenAsync()
        {
            loggingService.Info($"{LogPrefix} Getting OAuth token.");

            var response = await GetAndParseSecondaryTokenData();

            if (response == null)
            {
                return null;
            }

            try
            {
                loggingService.Info($"{LogPrefix} Attempting to exchange secondary token for OAuth token.");

                shareFileClient.BaseUri = new Uri($"https://{response.Subdomain}.{response.ApiCp}/sf/v3");
                var oauthTokenMeta = await shareFileClient.DsAuth.CreateOAuthToken(response.DsAuthContext).ExecuteAsync();

                if (oauthTokenMeta == null)
                {
                    loggingService.Error($"{LogPrefix} Token metadata in API response is null.");
                    return null;
                }

                // The user is saved before the token is returned, so
                // VerifyCurrentUserMatchesWorkspaceAsync can later compare it with the workspace
                // app's signed-in user. CwcCustomer cannot be null here because parsing rejected
                // data without it.
                var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
                settingsProvider.AuthSettings.WorkspaceUser = new WorkspaceUser
                {
                    DomainAndUserName = response.UserName,
                    CustomerID = response.WorkspaceShareFileData.CwcCustomer.Id
                };

                return new OAuthToken()
                {
                    AccessToken = oauthTokenMeta.AccessToken,
                    RefreshToken = oauthTokenMeta.RefreshToken,
                    TokenType = oauthTokenMeta.TokenType,
                    Subdomain = oauthTokenMeta.Subdomain,
                    ApiControlPlane = oauthTokenMeta.ApiCP,
                    ApplicationControlPlane = oauthTokenMeta.AppCP,
                    ExpiresIn = oauthTokenMeta.ExpiresIn
                };
            }
            catch (Exception e)
            {
                loggingService.Error(e, $"{LogPrefix} Unable to exchange DS Auth token for OAuth token.");
                return null;
            }
        }

        /// <summary>
        /// Each failing step logs and returns null, so callers need only a null check. Success
        /// needs a token response, parseable JSON with CwcCustomer, and a DsAuthTokenUrl that
        /// splits into at least four parts.
        /// </summary>
        private async Task<ParsedSecondaryTokenData> GetAndParseSecondaryTokenData()
        {
            var secondaryTokenResponse = await GetSecondaryToken();

            if (secondaryTokenResponse == null)
            {
                loggingService.Info($"{LogPrefix} Secondary token response is null.");
                return null;
            }

            if (!TryParseShareFileData(secondaryTokenResponse.ShareFileData, out var workspaceShareFileData))
            {
                return null;
            }

            // Covers both JSON that parsed to null and data lacking the customer block.
            if (workspaceShareFileData?.CwcCustomer == null)
            {
                loggingService.Error($"{LogPrefix} ShareFileData or CwcCustomer data missing from response from Workspace app.");
                return null;
            }

            if (string.IsNullOrEmpty(workspaceShareFileData.DsAuthTokenUrl))
            {
                loggingService.Error($"{LogPrefix} DsAuthTokenUrl data missing from response from Workspace app.");
                return null;
            }

            string apiCp = null, subdomain = null;

            ShareFileControlPlane controlPlane;

            try // DsAuthTokenUrl = https://subdomain.sharefile.com/api/token/dsauthtoken
            {
                // Splitting on dots and slashes and dropping empties turns a URL whose host is
                // S.D.T into https:, S, D, T, api, token, dsauthtoken. Index 1 is therefore the
                // subdomain, and indices 2 and 3 form the control plane D.T. A host with more
                // labels yields its second and third labels. Fewer than four parts makes the index
                // throw, which is caught below.
                var urlParts = workspaceShareFileData.DsAuthTokenUrl.Split(new[] { '.', '/' }, StringSplitOptions.RemoveEmptyEntries);
                subdomain = urlParts[1];
                apiCp = $"{urlParts[2]}.{urlParts[3]}";
            }
            catch (Exception e)
            {
                loggingService.Error(e, $"{LogPrefix} Unable to get API CP or subdomain from ShareFile data DSAuthTokenUrl.");
                return null;
            }

            // When the lookup for apiCp yields null, the default control plane is used. The chosen
            // plane supplies the OAuth client id.
            controlPlane = ShareFileControlPlanes.Values[apiCp] ?? ShareFileControlPlanes.Values.Default;

            loggingService.Info($"{LogPrefix} Obtained secondary token and ShareFile data from Workspace App.");

            // The secondary token becomes the DS auth token, and the workspace customer Id and
            // GeoId form the cloud customer context. The raw data, user name, control plane and
            // subdomain travel along for GetOAuthTokenAsync.
            return new ParsedSecondaryTokenData()
            {
                DsAuthContext = new DsAuthContext()
                {
                    DsAuthToken = secondaryTokenResponse.SecondaryToken,
                    OAuthClientId = controlPlane.ClientId,
                    ObrotroCloudContext = new ObrotroCloudCustomerContext()
                    {
                        CustomerId = workspaceShareFileData.CwcCustomer.Id,
                        GeoId = workspaceShareFileData.CwcCustomer.GeoId
                    }
                },
                WorkspaceShareFileData = workspaceShareFileData,
                UserName = secondaryTokenResponse.UserName,
                ApiCp = apiCp,
                Subdomain = subdomain
            };
        }

        /// <summary>
        /// Any exception from GetToken, not only a timeout, ends in null rather than propagating.
        /// </summary>
        private async Task<SFMessage> GetSecondaryToken()
        {
            try
            {
                loggingService.Info($"{LogPrefix} Attempting to get secondary token from Workspace App.");
                return await workspaceApp.GetToken();
            }
            catch (TimeoutException e)
            {
                // Timeouts are expected if Workspace app is not running; no need to log as error.
                loggingService.Info($"{LogPrefix} Workspace App connection attempt timeout: {e.Message}");
            }
            catch (Exception e)
            {
                loggingService.Error(e, $"{LogPrefix} Unable to get secondary token.");
            }

            return null;
        }

        /// <summary>
        /// A true result can still carry a null object, for example when the JSON text is null.
        /// That is why both callers check CwcCustomer with ?. afterwards. False means
        /// deserialization threw and the error was logged.
        /// </summary>
        private bool TryParseShareFileData(string data, out WorkspaceShareFileData workspaceShareFileData)
        {
            workspaceShareFileData = null;

            try
            {
                workspaceShareFileData = JsonConvert.DeserializeObject<WorkspaceShareFileData>(data);
                return true;
            }
            catch (Exception e)
            {
                loggingService.Error(e, $"{LogPrefix} Unable to parse ShareFile data.");
                return false;
            }
        }

        private void HandleLoginFinishedMessage(LoginFinishedMessage message)
        {
            // Other token sources and failed logins are ignored, so listening starts only for
            // workspace SSO sessions.
            if (message.Success && message.OAuthTokenSource == OAuthTokenSource.WorkspaceSso)
            {
                loggingService.Info($"{LogPrefix} Listening for notifications from Workspace App.");

                lock (listeningLock)
                {
                    // Checked under the lock so two login messages cannot both start the listener.
                    // A fresh start also refills the retry budget to 3.
                    if (!isListening)
                    {
                        workspaceApp.ListenNotification();
                        isListening = true;
                        listenRetryAttemptsRemaining = 3;
                    }
                }

                var loginService = ServiceLocator.Current.GetInstance<ILoginService>();

                // Removing before adding keeps exactly one subscription however many login
                // messages arrive; removing a handler that is not attached does nothing.
                loginService.LogoutStarted -= LoginService_LogoutStarted;
                loginService.LogoutStarted += LoginService_LogoutStarted;
            }
        }

        /// <summary>
        /// As an async void event handler, any exception it threw would not reach the code raising
        /// the event, so the awaited notification is wrapped in try/catch.
        /// </summary>
        private async void LoginService_LogoutStarted(object sender, LogoutStartedEventArgs e)
        {
            loggingService.Info($"{LogPrefix} Detected logout initiated, checking if Workspace App notification is required.");

            if (e.OAuthTokenSource != OAuthTokenSource.WorkspaceSso)
            {
                loggingService.Info($"{LogPrefix} Token source is not Workspace SSO, skipping logout notification.");
                return;
            }

            // The flag is set before notifying the workspace app, so any logoff notification
            // arriving after this point finds it and does not start a second logout.
            lock (logoutLock)
            {
                isUserInitiatedLogout = true;
            }

            try
            {
                loggingService.Info($"{LogPrefix} Notifying Workspace App of logout.");
                await workspaceApp.NotifyLogOff();
            }
            catch (Exception exception)
            {
                loggingService.Error(exception, $"{LogPrefix} Unable to notify Workspace App of logout.");
            }
        }

        private async void WorkspaceApp_ListenerError(object sender, ListenerEventArgs e)
        {
            // Marked not listening first, so a login message arriving during the 30-second wait
            // below may start the listener itself.
            lock (listeningLock)
            {
                isListening = false;
            }

            if (e.CustomException is TimeoutException)
            {
                loggingService.Error($"{LogPrefix} Received listener error notification from Workspace App due to connection timeout.");
            }
            else
            {
                loggingService.Error(e.CustomException, $"{LogPrefix} Received listener error notification from Workspace App.");
            }

            // Try to restart listening in case WSA is still running.
            if (listenRetryAttemptsRemaining-- > 0)
            {
                // The post-decrement compares the old value. With 3 remaining, retries happen at
                // 3, 2 and 1 and log 2, 1 and 0 remaining. The fourth error sees 0, leaves the
                // counter at -1 and goes to the reset below.
                await Task.Delay(TimeSpan.FromSeconds(30));

                loggingService.Info($"{LogPrefix} Attempting to restart listener, attempts remaining: {listenRetryAttemptsRemaining}");
                workspaceApp.ListenNotification();

                lock (listeningLock)
                {
                    isListening = true;
                }
            }
            else
            {
                loggingService.Warn($"{LogPrefix} Unable to listen for notifications from Workspace App.");
                // After the warning the budget refills to 3, so errors after a later start get
                // three more retries.
                listenRetryAttemptsRemaining = 3; // Reset
            }
        }

        /// <summary>
        /// Only the listening flag changes; an app exit triggers no logout and no restart.
        /// </summary>
        private void WorkspaceApp_ReceiverAppExited(object sender, EventArgs e)
        {
            lock (listeningLock)
            {
                isListening = false;
                loggingService.Info($"{LogPrefix} Received app exit notification from Workspace App. (No action)");
            }
        }

        private void WorkspaceApp_ReceiverLoggedOff(object sender, EventArgs e)
        {
            loggingService.Info($"{LogPrefix} Received logoff notification from Workspace App.");
            PerformLogOff();
        }

        private void WorkspaceApp_PrimaryAccountChanged(object sender, EventArgs e)
        {
            loggingService.Info($"{LogPrefix} Received primary account changed notification from Workspace App.");
            PerformLogOff();
        }

        /// <summary>
        /// Shared by the logoff and primary-account-changed notifications.
        /// </summary>
        private void PerformLogOff()
        {
            lock (listeningLock)
            {
                isListening = false;
            }

            // Sometimes notifications are duplicated (e.g., logoff and primary account change).
            // Check and reset isUserInitiatedLogout after notification processing to avoid duplicated logouts.

            lock (logoutLock)
            {
                // The flag absorbs one notification: it is cleared and that notification is
                // dropped. A second duplicate notification then continues to the checks below.
                if (isUserInitiatedLogout)
                {
                    isUserInitiatedLogout = false;
                    loggingService.Info($"{LogPrefix} Detected user-initiated logout.");
                    return;
                }
            }

            var settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();

            // Sessions signed in by other means are left alone, so a workspace logoff ends only
            // workspace SSO sessions.
            if (settingsProvider.AuthSettings.OAuthTokenSource != OAuthTokenSource.WorkspaceSso)
            {
                loggingService.Info($"{LogPrefix} Not authenticated with Workspace SSO token, skipping logout.");
                return;
            }

            var loginService = ServiceLocator.Current.GetInstance<ILoginService>();
            // Unsubscribing before sending the logout means a LogoutStarted event raised for it
            // does not reach LoginService_LogoutStarted. The workspace app is therefore not
            // notified of a logoff it started itself. The next successful workspace SSO login
            // subscribes again.
            loginService.LogoutStarted -= LoginService_LogoutStarted;

            loggingService.Info($"{LogPrefix} Initiating logout.");
            // UserInitiated is true even though the trigger came from the workspace app.
            Messenger.Current.Send(new LogoutUserMessage() { UserInitiated = true });
        }

        public async Task<bool> VerifyCurrentUserMatchesWorkspaceAsync(WorkspaceUser workspaceUser)
        {
            loggingService.Info($"{LogPrefix} Checking current CFO user against logged in Workspace App user.");

            // The check fails open: missing saved data, a null or nameless reply, unparseable data
            // or any exception all return true. False comes only when both values are known and
            // differ.
            if (string.IsNullOrWhiteSpace(workspaceUser?.DomainAndUserName) || string.IsNullOrWhiteSpace(workspaceUser.CustomerID))
            {
                loggingService.Info($"{LogPrefix} Last Workspace user missing data.");
                return true;
            }

            try
            {
                var workspaceUserResponse = await workspaceApp.GetLoggedInUser();

                if (workspaceUserResponse == null)
                {
                    loggingService.Info($"{LogPrefix} Workspace App returned null.");
                    return true;
                }

                if (string.IsNullOrWhiteSpace(workspaceUserResponse.UserName))
                {
                    loggingService.Info($"{LogPrefix} Workspace App returned empty UserName.");
                    return true;
                }

                if (!TryParseShareFileData(workspaceUserResponse.ShareFileData, out var workspaceShareFileData))
                {
                    return true;
                }

                if (workspaceShareFileData?.CwcCustomer == null)
                {
                    loggingService.Error($"{LogPrefix} ShareFileData or CwcCustomer data missing from response from Workspace app.");
                    return true;
                }

                // Both comparisons are ordinal and case-sensitive, so names differing only in
                // letter case count as a different user.
                return workspaceUserResponse.UserName == workspaceUser.DomainAndUserName &&
                       workspaceShareFileData.CwcCustomer.Id == workspaceUser.CustomerID;
            }
            catch (Exception e)
            {
                loggingService.Error(e, $"{LogPrefix} Unable to get current logged in user from Workspace App.");
                return true;
            }
        }

        public async Task<DsAuthContext> GetDsAuthContextAsync()
        {
            loggingService.Info($"{LogPrefix} Getting DS Auth context.");

            // Unlike GetOAuthTokenAsync, this neither changes the shared client's base URI nor
            // saves a workspace user.
            var response = await GetAndParseSecondaryTokenData();

            return response?.DsAuthContext;
        }

        /// <summary>
        /// Carries the parse results from GetAndParseSecondaryTokenData to its two callers.
        /// </summary>
        private class ParsedSecondaryTokenData
        {
            public DsAuthContext DsAuthContext { get; set; }

            public WorkspaceShareFileData WorkspaceShareFileData { get; set; }

            public string UserName { get; set; }

            public string ApiCp { get; set; }

            public string Subdomain { get; set; }
        }
    }
}
