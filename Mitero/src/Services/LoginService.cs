/*
 * Signs the user in and out of the ShareFile client and keeps the online and offline login flags.
 * LogIn first tries the stored token. It reauthenticates online when a connection exists, or marks
 * the user offline when there is none. If that fails, it logs out and asks the token provider for
 * a new token. An online login refreshes the token, opens a client session, loads the user and
 * account settings, and takes the online flag from the connector authorization result. Calls that
 * arrive while an attempt is pending await the same TaskCompletionSource. LogOut raises its events
 * around a full reset of settings, client credentials, analytics properties and the lifecycle
 * service.
 */
using Mitero.Services.Analytics.Events;
using Mitero.Auth;
using Mitero.Auth.Credentials;
using Mitero.Auth.Connector;
using Mitero.FeatureFlag;
using Mitero.Extensions;
using static Mitero.Ioc;
using Mitero.Messages;
using Mitero.Services.Analytics;
using Mitero.Services.Connection;
using Mitero.Utility;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.ViewModels.MessageBox;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Local = Mitero.Localization;

#nullable enable

namespace Mitero.Services
{
    /// <summary>
    /// The login state lives only in the two flag properties and the pending completion source, so
    /// every change to them goes through LogIn, LoginWithOAuthToken, LoginUserOffline or LogOut.
    /// </summary>
    public class LoginService : ILoginService
    {
        private const string LogPrefix = "[LoginService]";
        private const int CannotConnect = 12029;
        private readonly ISettingsProvider settingsProvider;
        private readonly IConnectionService connectionService;
        private readonly IOAuthTokenProvider oAuthTokenProvider;
        private readonly IOAuthServiceFactory oAuthServiceFactory;
        private readonly IShareFileClient shareFileClient;
        private readonly IDelayedActionService delayedActionService;
        private readonly IRegistryService registryService;
        private readonly IAnalyticsService analyticsService;
        private readonly ICredentialStorageProvider credentialStorageProvider;
        private readonly IConnectorAuthService connectorAuthService;
        private readonly ILoggingService loggingService;
        private readonly ILaunchDarklyContextUpdater ldContextUpdater;

        // Handle multiple login requests during launch
        private TaskCompletionSource<bool>? logInTaskCompletionSource;

        /// <summary>
        /// True for either mode; LoginUserOffline sets offline and clears online, and the online
        /// path sets offline to false, so at most one flag is true after a login.
        /// </summary>
        public bool LoggedIn => LoggedInOnline || LoggedInOffline;

        /// <summary>
        /// Set to true only by LoginWithOAuthToken, from the connector authorization result; LogIn
        /// and LogOut reset it to false.
        /// </summary>
        public bool LoggedInOnline { get; private set; }
        public bool LoggedInOffline { get; private set; }

        public event EventHandler? LoginStarted;
        public event EventHandler<LoginFinishedEventArgs>? LoginFinished;
        public event EventHandler<LogoutStartedEventArgs>? LogoutStarted; // Sends the OAuthTokenSource where login is still active
        public event EventHandler? LogoutFinished;

        /// <summary>
        /// Only stores the dependencies; nothing is contacted until LogIn or LogOut is called.
        /// </summary>
        public LoginService(ISettingsProvider settingsProvider, IConnectionService connectionService, IOAuthTokenProvider oAuthTokenProvider,
            IOAuthServiceFactory oAuthServiceFactory, IShareFileClient shareFileClient, IDelayedActionService delayedActionService,
            IRegistryService registryService, IAnalyticsService analyticsService, ICredentialStorageProvider credentialStorageProvider,
            IConnectorAuthService connectorAuthService, ILaunchDarklyContextUpdater ldContextUpdater, ILoggingService loggingService)
        {
            this.settingsProvider = settingsProvider;
            this.connectionService = connectionService;
            this.oAuthTokenProvider = oAuthTokenProvider;
            this.oAuthServiceFactory = oAuthServiceFactory;
            this.shareFileClient = shareFileClient;
            this.delayedActionService = delayedActionService;
            this.registryService = registryService;
            this.analyticsService = analyticsService;
            this.credentialStorageProvider = credentialStorageProvider;
            this.connectorAuthService = connectorAuthService;
            this.ldContextUpdater = ldContextUpdater;
            this.loggingService = loggingService;
        }

        /// <summary>
        /// The returned value is LoggedInOnline, not whether authentication succeeded. For example,
        /// with a stored token and no connection, TryReAuthenticate returns true, the success tasks
        /// run, LoginFinished reports Success true, yet LogIn returns false.
        /// </summary>
        public async Task<bool> LogIn()
        {
            // Only an online login short-circuits; a user logged in offline goes through a full
            // new attempt on the next call.
            if (LoggedInOnline)
            {
                return true;
            }

            // A caller arriving while an attempt is pending awaits the shared task instead of
            // starting a second login.
            if (logInTaskCompletionSource != null)
            {
                return await logInTaskCompletionSource.Task;
            }

            logInTaskCompletionSource = new TaskCompletionSource<bool>();
            bool isAuthenticated = false;
            loggingService.Info($"{LogPrefix} Attempting Login.");
            try
            {
                LoginStarted?.Invoke(this, EventArgs.Empty);
                // Both flags are cleared before the attempt, so during the attempt LoggedIn reads
                // false.
                LoggedInOnline = false;
                LoggedInOffline = false;

                if (!settingsProvider.AuthSettings.IsTokenEmpty)
                {
                    // The token is non-null here because IsTokenEmpty was false just above.
                    isAuthenticated = await TryReAuthenticate(settingsProvider.AuthSettings.Token!).ConfigureAwait(false);
                    // If we have an actual login failure, perform the login failure tasks and try new login.
                    if (!isAuthenticated)
                    {
                        // The failed token is discarded through a full automatic LogOut before a
                        // new token is requested.
                        PerformLoginFailureTasks();
                    }
                }

                bool newUserLogin = false;
                if (!isAuthenticated)
                {
                    newUserLogin = true;
                    // newUserLogin is set whenever the stored token is absent or was rejected; it
                    // decides whether the login analytics event is logged.
                    isAuthenticated = await LogInNewUser().ConfigureAwait(false);
                }

                if (isAuthenticated)
                {
                    PerformLoginSuccessTasks(newUserLogin);
                }
                else
                {
                    // When the stored token failed too, LogOut runs a second time here, after the
                    // one above.
                    PerformLoginFailureTasks();
                }

                return LoggedInOnline;
            }
            catch (Exception ex)
            {
                // Reached by exceptions that the helper methods let through: LogInNewUser catches
                // only OAuthErrorException, and the success tasks and event handlers have no catch
                // of their own.
                loggingService.Error(ex, $"{LogPrefix} Unable to log in.");
                Messenger.Current.Send(new DisplayErrorNotificationMessage
                {
                    UserMessage = Local.Localized.LoginError,
                    SupportMessage = ex.Message,
                    Window = OutlookWindowType.Explorer
                });

                return false;
            }
            finally
            {
                // Listeners get isAuthenticated, which can be true for an offline or
                // connector-unauthorized login even though LogIn returns false.
                LoginFinished?.Invoke(this, new LoginFinishedEventArgs
                {
                    OAuthTokenSource = settingsProvider.AuthSettings.OAuthTokenSource,
                    Success = isAuthenticated,
                });


                Messenger.Current.Send(new LoginFinishedMessage
                {
                    Success = isAuthenticated,
                    OAuthTokenSource = settingsProvider.AuthSettings.OAuthTokenSource,
                });
                // Completes the shared task before clearing the field, so callers awaiting a
                // concurrent LogIn receive what this attempt returns: whether the user is online.
                // Because this runs in finally, waiters are released even when the attempt throws.
                logInTaskCompletionSource.SetResult(LoggedInOnline);
                // Clearing the field lets the next LogIn start a fresh attempt rather than reuse a
                // finished task.
                logInTaskCompletionSource = null;
            }
        }

        /// <summary>
        /// A failure is treated as an automatic logout, so LogOut stashes settings when a user id
        /// is present instead of logging a user-initiated logout.
        /// </summary>
        private void PerformLoginFailureTasks()
        {
            loggingService.Info($"{LogPrefix} Performing login failure tasks.");
            LogOut();
        }

        /// <summary>
        /// Runs after both online and offline success. It reads the token, account and user from
        /// settings, so it must follow whatever loaded them.
        /// </summary>
        private void PerformLoginSuccessTasks(bool newUserLogin)
        {
            loggingService.Info($"{LogPrefix} Performing login success tasks.");
            analyticsService.SetProperty(EventProperty.ApiCP, settingsProvider.AuthSettings.Token!.ApiControlPlane);
            analyticsService.SetProperty(EventProperty.AppCP, settingsProvider.AuthSettings.Token.ApplicationControlPlane);
            analyticsService.SetProperty(EventProperty.Subdomain, settingsProvider.AuthSettings.Token.Subdomain);
            analyticsService.SetProperty(EventProperty.PlanTrack, settingsProvider.ShareFileSettings.Account.PlanTrack);
            // PlanType is set only when trial status is known; a null IsFreeTrial leaves the
            // property untouched.
            if (settingsProvider.ShareFileSettings.Account.IsFreeTrial != null)
            {
                analyticsService.SetProperty(EventProperty.PlanType, settingsProvider.ShareFileSettings.Account.IsFreeTrial.Value ? "trial" : "paid");
            }
            // Reauthentication with a stored token does not count as a login event; only a newly
            // obtained token does.
            if (newUserLogin)
            {
                analyticsService.LogEvent(analyticsService.Events.Login.LogIn(settingsProvider.AuthSettings.OAuthTokenSource.ToString()));
            }
            settingsProvider.AuthSettings.Save();
            settingsProvider.ShareFileSettings.Save();
            settingsProvider.PluginSettings.Save();
            // The context update is not awaited, so a failure there does not affect the login
            // result.
            ldContextUpdater.UpdateContextAsync(settingsProvider.ShareFileSettings.User).Forget();
            registryService.WebPopDialogCanceledCount = 0;

            // Enabling the lifecycle service is the last step; LogOut disables it again.
            ServiceLocator.Current.GetInstance<ILifecycleService>().Enable();
        }

        /// <summary>
        /// With a connection, the stored token goes through the full server login. Without one, the
        /// user is marked offline without contacting the server and the method returns true. Any
        /// exception ends as false, which makes LogIn discard the token.
        /// </summary>
        private async Task<bool> TryReAuthenticate(OAuthToken token)
        {
            loggingService.Info($"{LogPrefix} Token found, attempting reauthentication.");
            try
            {
                if (connectionService.IsConnected())
                {
                    return await LoginWithOAuthToken(token).ConfigureAwait(false);
                }

                LoginUserOffline(token);
                return true;
            }
            catch (OAuthErrorException oaee)
            {
                loggingService.Error(oaee, $"{LogPrefix} OAuthErrorException in TryReAuthenticateAsync; token might be expired or revoked: " + oaee.Message);
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} exception in TryReAuthenticateAsync");
            }
            return false;
        }

        /// <summary>
        /// A null token from the provider returns false without an error notification. Exceptions
        /// other than OAuthErrorException propagate to LogIn, which shows the generic login error.
        /// </summary>
        private async Task<bool> LogInNewUser()
        {
            loggingService.Info($"{LogPrefix} Attempting to log in new user.");
            try
            {
                var token = await oAuthTokenProvider.GetOAuthToken().ConfigureAwait(false);
                if (token == null)
                {
                    return false;
                }
                return await LoginWithOAuthToken(token).ConfigureAwait(false);
            }
            catch (OAuthErrorException oaee)
            {
                loggingService.Error(oaee, $"{LogPrefix} OAuthErrorException in LogInNewUser: " + oaee.Message);
                Messenger.Current.Send(new DisplayErrorNotificationMessage
                {
                    UserMessage = Local.Localized.LoginError,
                    SupportMessage = Local.Localized.LoginErrorInvalidToken,
                    Window = OutlookWindowType.Explorer
                });

                return false;
            }
        }

        /// <summary>
        /// Only the flags change; no session is opened and no user or account settings are loaded
        /// in this mode.
        /// </summary>
        private void LoginUserOffline(OAuthToken token)
        {
            loggingService.Info($"{LogPrefix} No connection available, logging user in offline.");
            
            LoggedInOnline = false;
            LoggedInOffline = true;
            
        }

        /// <summary>
        /// Returns true only when every server step succeeds. Network errors and other exceptions
        /// are caught here, a dialog is queued, and the result is false, so callers see failure
        /// rather than an exception.
        /// </summary>
        private async Task<bool> LoginWithOAuthToken(OAuthToken token)
        {
            loggingService.Info($"[LoginService] Logging in with OAuth token." );
            OAuthResponseBase authResponse;
            try
            {
                // The response's RefreshedAsExpired tells whether a new token was issued; either
                // way the response becomes the current token.
                authResponse = await oAuthServiceFactory
                    .GetInstance()
                    .RefreshTokenIfExpiredAsync(token).ConfigureAwait(false);
                loggingService.Info($"[LoginService] OAuth response refresh as expired: {authResponse.RefreshedAsExpired}");
                // Stored before the session is opened because the base URL and the access token
                // below are read back from AuthSettings.
                settingsProvider.AuthSettings.SetOAuthToken(authResponse);

                // The OData endpoint is the token's fully qualified base URL with the path "sf/v3"
                // appended.
                string odataUrl = settingsProvider.AuthSettings.FullyQualifiedBaseUrl.AddPath("sf/v3");
                shareFileClient.InitSession(new System.Uri(odataUrl), settingsProvider.AuthSettings.Token!.AccessToken);

                // The first authenticated request against the new session; the account settings
                // are loaded from it once the user is known.
                Session session = await shareFileClient.Sessions.GetSessionWithPrefer("navigationlinks").ExecuteAsync().ConfigureAwait(false);
                // Stored network credentials are added only after InitSession, so they attach to
                // the new session.
                LoadExistingNetworkCredentials();

                var user = await shareFileClient.Users.Get().Select("Company,EmailAddress,FirstName,LastName,IsLocalAdministrator,IsLocalUser,BaseUri,DefaultZoneId,AllowSoftwareAccess")
                                                .XPath(Constants.XPath.VersionPrimaryOnly)
                                                .Expand("Preferences,Client")
                                                .ExecuteAsync()
                                                .ConfigureAwait(false);

                settingsProvider.ShareFileSettings.User = user;
                // The session fetched above is passed along so account settings are refreshed from
                // the same session.
                await settingsProvider.ShareFileSettings.RefreshFromApiAsync((IInternalShareFileClient)shareFileClient, session).ConfigureAwait(false);

                // Compares the control plane of the token passed in with the one now held in
                // settings. If they differ, the method returns false with both flags still as
                // LogIn reset them, and the token is not saved again.
                if (!settingsProvider.AuthSettings.IsTokenEmpty && token.ApiControlPlane != settingsProvider.AuthSettings.Token!.ApiControlPlane)
                {
                    return false;
                }

                // Connector stuff
                settingsProvider.ShareFileSettings.User = await connectorAuthService.GetConnectorResultForLogin(user).ConfigureAwait(false);

                // A user whose connector is not authorized leaves LoggedInOnline false even though
                // this method goes on to return true.
                LoggedInOnline = settingsProvider.ShareFileSettings.User.IsConnectorAuthorized;
                LoggedInOffline = false;

                // Log some info that is useful for customer support to know
                loggingService.Info($"Login successful. Customer has connector: {settingsProvider.ShareFileSettings.Account.HasConnector}, " +
                    $"Customer has authorized user: {settingsProvider.ShareFileSettings.User.IsConnectorAuthorized}, " +
                    $"Customer current user has User Id: {settingsProvider.ShareFileSettings.User.UserId}");

            }
            catch (HttpRequestException ex) when (ex.IsNetworkConnectionError())
            {
                loggingService.Error(ex, $"[LoginService] HttpRequestException in LoginWithOAuthToken with cannot-connect error code:");
                // The dialog is handed to the delayed action service and not awaited, so false is
                // returned before it is shown.
                delayedActionService.ExecuteAsync(() =>
                {
                    var viewModel = new MessageBoxViewModel()
                    {
                        MessageHeaderText = Local.Localized.CantConnect,
                        MessageText = ex.Message,
                        MessageIcon = MessageBoxIconType.WarningRed,
                        LinkText = Local.Localized.FindSolutionInKnowledgeBase,
                        LinkUrl = Local.Localized.URL_KnowledgeBase,
                        SecondaryLinkText = Local.Localized.ContactSupport,
                        SecondaryLinkUrl = string.Format("https://www.sharefile.com/support", "sharefile"),
                    };
                    var messageBox = new MessageBoxHost(viewModel)
                    {
                        Text = Local.Localized.ErrorTitle
                    };
                    messageBox.ShowDialog(new OutlookWin32Window(OutlookWindowType.Explorer));
                });
                return false;
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"[LoginService] HttpRequestException in LoginWithOAuthToken");
                // The same deferred dialog as above, but with the generic unexpected-error text
                // instead of the exception message.
                delayedActionService.ExecuteAsync(() =>
                {
                    var viewModel = new MessageBoxViewModel()
                    {
                        MessageHeaderText = Local.Localized.LoginError,
                        MessageText = Local.Localized.LoginErrorUnexpected,
                        MessageIcon = MessageBoxIconType.WarningRed,
                        LinkText = Local.Localized.FindSolutionInKnowledgeBase,
                        LinkUrl = Local.Localized.URL_KnowledgeBase,
                        SecondaryLinkText = Local.Localized.ContactSupport,
                        SecondaryLinkUrl = string.Format("https://www.sharefile.com/support", "sharefile"),
                    };
                    var messageBox = new MessageBoxHost(viewModel)
                    {
                        Text = Local.Localized.ErrorTitle
                    };
                    messageBox.ShowDialog(new OutlookWin32Window(OutlookWindowType.Explorer));
                });

                return false;
            }

            loggingService.Info($"{LogPrefix} Saving OAuth token.");
            // We have a verified login, lets save the token now (the refreshed one when it was refreshed).
            settingsProvider.AuthSettings.SetOAuthToken(authResponse);

            return true;
        }

        /// <summary>
        /// A null collection adds nothing. Otherwise each stored credential is registered with the
        /// client under its resource URI and authentication type.
        /// </summary>
        private void LoadExistingNetworkCredentials()
        {
            var creds = credentialStorageProvider.GetNetworkCredentials();
            if (creds == null)
            {
                return;
            }

            foreach (var cred in creds)
            {
                shareFileClient.AddCredentials(cred.ResourceUri, cred.AuthenticationType, cred);
            }
        }

        /// <summary>
        /// Called directly for user sign-out and internally by the failure path with the default
        /// false.
        /// </summary>
        public void LogOut(bool userInitiated = false)
        {
            loggingService.Info($"{LogPrefix} Logging out " + (userInitiated ? $"(User-initiated)" : $"(Automatic)"));

            LoggedInOnline = false;
            LoggedInOffline = false;

            // Raised before settings are reset, so handlers still see the OAuthTokenSource of the
            // session that is ending.
            LogoutStarted?.Invoke(this, new LogoutStartedEventArgs
            {
                OAuthTokenSource = settingsProvider.AuthSettings.OAuthTokenSource,
            });


            // A user-initiated logout logs an analytics event and stashes nothing. An automatic
            // logout stashes settings only when a user id is present, so an empty or whitespace id
            // skips the stash.
            if (userInitiated)
            {
                analyticsService.LogEvent(analyticsService.Events.Login.LogOut);
            }
            else if (!string.IsNullOrWhiteSpace(settingsProvider.ShareFileSettings.User.Id))
            {
                settingsProvider.StashSettings();
            }

            // Settings are reset and providers reinitialized, which leaves AuthSettings in the
            // state that LogIn's IsTokenEmpty check reads on the next attempt.
            settingsProvider.ResetSettings();
            settingsProvider.InitializeProviders();
            // Clears the feature-flag context without waiting for the update to finish.
            ldContextUpdater.UpdateContextAsync(null).Forget();
            ViewModelLocator.ClearEncryptedEmailViewModel();
            ViewModelLocator.ClearMessageHeaderViewModel();
            registryService.RemoveAllStoredZoneCredentials();

            // Reset shareFileClient
            shareFileClient.ClearCredentialsAndCookies();
            // Analytics properties set by the success tasks are cleared, so the next user starts
            // without them.
            analyticsService.ClearProperties();

            ServiceLocator.Current.GetInstance<ILifecycleService>().Disable();

            // Raised last, after settings, client credentials and the lifecycle service have all
            // been reset.
            LogoutFinished?.Invoke(this, EventArgs.Empty);
        }
    }
}
#nullable restore
