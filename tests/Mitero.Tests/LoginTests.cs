/*
 * Exercises the add-in's sign-in and sign-out through the services that ServiceRegister wires into
 * a fresh SimpleIoc container. Each test instance points the app-data and cloud-root environment
 * variables at its own temp folder. It registers fakes for the Outlook application, the connection
 * check, the registry, the web sign-in window and the delayed-action queue, then lets
 * ServiceRegister add the rest. Tests call LogIn or LogOut and inspect the settings, the fake
 * registry and the recorded actions. Dispose shuts the lifecycle service down, restores the
 * variables and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;
using Microsoft.Win32;
using Mitero.Auth;
using Mitero.Auth.VdaSSO;
using Mitero.Auth.WebPop;
using Mitero.Enums;
using Mitero.Messages;
using Mitero.Services;
using Mitero.Services.Connection;
using ShareFile.Api.Client.Requests.Providers;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using VdaTokenEndpoint;
using Xunit;

namespace Mitero.Tests
{
    /// <summary>
    /// Sign-in and sign-out through LoginService as ServiceRegister joins it, against the cloud
    /// stand-in, with a connection that is up and a web sign-in window the user dismisses.
    /// </summary>
    [Collection("Add-in")]
    public class LoginTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each test instance gets its own
        /// folder under the temp path.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "mitero-login-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// These hold the values from before the test, which may be null, so that Dispose can put
        /// them back. Setting a variable to null removes it.
        /// </summary>
        private readonly string savedAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);
        private readonly string savedCloudRoot = Environment.GetEnvironmentVariable(CloudStore.RootVariable);
        private readonly TestRegistry registry = new TestRegistry();
        /// <summary>
        /// This list is shared with RecordingDelayedActions, which appends every action queued
        /// through ExecuteAsync, so tests can inspect queued work that never ran.
        /// </summary>
        private readonly List<System.Action> dialogs = new List<System.Action>();
        private readonly SimpleIoc ioc = new SimpleIoc();
        private readonly AddinModule module;

        public LoginTests()
        {
            // The variables are set before the module and the services exist, so any path they
            // read comes from this instance's temp folder.
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, Path.Combine(root, "cloud"));
            // With no synchronization context, awaited continuations run on the thread pool, so
            // blocking on .Result in the tests cannot deadlock waiting for a captured context.
            SynchronizationContext.SetSynchronizationContext(null);
            module = new AddinModule();

            // These Ioc members are shared by the whole process and replaced for each test, which
            // is one reason the class sits in a named xUnit collection that runs serially.
            Ioc.ServiceLocator = ioc;
            Ioc.Messenger = new GalaSoft.MvvmLight.Messaging.Messenger();
            Ioc.ViewModelLocator = new ViewModelLocator();
            ioc.Register<Microsoft.Office.Interop.Outlook.Application>(() => new ApplicationObject("user@example.com"));
            // Connected always reports a live connection and ignores ConnectionChanged
            // subscribers.
            ioc.Register<IConnectionService, Connected>();
            ioc.Register<IRegistryService>(() => registry);
            // DismissedWebPop throws WebPopCanceledException on every call, so any path that falls
            // back to the web window ends as a user cancel.
            ioc.Register<IWebPopAuthTokenProvider, DismissedWebPop>();
            // The actions queued for Outlook's main thread (LoginService's error dialogs among them) are kept, not run.
            ioc.Register<IDelayedActionService>(() => new RecordingDelayedActions(dialogs));
            new ServiceRegister().RegisterServices(ioc, new ViewModelProvider());
        }

        public void Dispose()
        {
            // Shutdown runs while the overridden paths are still in effect, before the variables
            // are restored.
            ioc.GetInstance<ILifecycleService>().Shutdown();
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, savedAppData);
            Environment.SetEnvironmentVariable(CloudStore.RootVariable, savedCloudRoot);
            // Only IOException is swallowed here. Any other failure from the recursive delete
            // still fails the test.
            try { Directory.Delete(root, true); } catch (IOException) { } // a background write may still hold the folder
        }

        /// <summary>
        /// Both properties call GetInstance on every access, so a test always reads whatever
        /// instance the container currently returns.
        /// </summary>
        private ISettingsProvider Settings => ioc.GetInstance<ISettingsProvider>();
        private ILoginService Login => ioc.GetInstance<ILoginService>();

        /// <summary>
        /// GetAwaiter().GetResult() blocks and rethrows the original exception rather than wrapping
        /// it in an AggregateException.
        /// </summary>
        private OAuthToken IssueToken() => ioc.GetInstance<IOAuthServiceFactory>().GetInstance()
            .ExchangeAuthorizationCodeAsync(new OAuthAuthorizationCode { Code = "x" }).GetAwaiter().GetResult();

        [Fact]
        public void StoredTokenRefreshedAtSignInIsTheOneKept()
        {
            var token = IssueToken();
            // The expiry is one minute in the past, so LogIn has to refresh the stored token
            // before it can succeed.
            token.ExpirationDate = DateTimeOffset.Now.AddMinutes(-1);
            Settings.AuthSettings.Token = token;

            Assert.True(Login.LogIn().Result);

            // The stand-in retires the old pair on refresh; the new one is what the next start reuses.
            Assert.NotEqual(token.RefreshToken, Settings.AuthSettings.Token.RefreshToken);
            // The kept token's expiry is in the future, showing that the refreshed token and not
            // the stale copy was stored.
            Assert.True(Settings.AuthSettings.Token.ExpirationDate > DateTimeOffset.Now);
        }

        [Fact]
        public void TokenThatExpiredAfterSignInIsRefreshedAndTheCallRetried()
        {
            Settings.AuthSettings.Token = IssueToken();
            Assert.True(Login.LogIn().Result);
            var signedIn = Settings.AuthSettings.Token.AccessToken;
            // Every token in the cloud store is expired, while the settings still hold the access
            // token from sign-in, so the next API call is made with a token the store now treats
            // as expired.
            CloudStore.Update(d => { d.Tokens.ForEach(t => t.Expires = DateTimeOffset.Now.AddMinutes(-1)); return true; });

            // The call must still return a user. Together with the asserts below, a changed access
            // token and LoggedIn staying true show that the token was refreshed and the call
            // retried.
            Assert.NotNull(ioc.GetInstance<ShareFile.Api.Client.IShareFileClient>().Users.Get().ExecuteAsync().Result);

            Assert.True(Login.LoggedIn);
            Assert.NotEqual(signedIn, Settings.AuthSettings.Token.AccessToken);
        }

        [Fact]
        public void ConcurrentLogInCallsGetTheSameResult()
        {
            Settings.AuthSettings.Token = IssueToken();
            // A user whose connector is not authorized signs in but is not online.
            CloudStore.Update(d => { d.User.IsConnectorAuthorized = false; return true; });

            // Both calls start before either result is read, so the second LogIn overlaps the
            // first.
            var first = Login.LogIn();
            var second = Login.LogIn();

            Assert.False(first.Result);
            Assert.False(second.Result);
        }

        [Fact]
        public void ConnectorFormsSignInPresentsTheIssuedTokenToTheConnectorHost()
        {
            // The Items(c1) URI is the connector host whose credential is checked at the end.
            var host = new Uri("https://acme.sharefile.com/cifs/v3/Items(c1)");
            var viewModel = new Mitero.Wpf.ViewModels.ConnectorAuthentication.ConnectorAuthenticationViewModel(host,
                new[] { new ShareFile.Api.Client.Requests.AuthenticationHeader("Forms", "https://acme.sharefile.com/forms/login Token https://acme.sharefile.com/forms/token") }, "Files");

            // The URI passed here is the token address from the Forms header, with a code query
            // parameter.
            var response = viewModel.TryCompleteFormsAuthenticationAsync(new Uri("https://acme.sharefile.com/forms/token?code=c0de")).Result;

            Assert.Equal(Mitero.Wpf.Actions.FormsAuthStatus.Success, response.Status);
            // Success alone is not enough: the shared client must also now hold an OAuth2
            // credential for the host under the Bearer scheme.
            Assert.IsType<ShareFile.Api.Client.Credentials.OAuth2Credential>(
                ioc.GetInstance<ShareFile.Api.Client.IShareFileClient>().GetCredential(host, "Bearer"));
        }

        [Fact]
        public void RefusedTokenSignsOutAndQueuesTheLoginErrorDialog()
        {
            var expired = false;
            // The flag turns true only if a DisplayTokenExpiredDialogMessage is sent, with this
            // test instance registered as the recipient.
            Ioc.Messenger.Register<DisplayTokenExpiredDialogMessage>(this, m => expired = true);
            // This marker value lets the test check that the ShareFile settings were reset by the
            // failed sign-in.
            Settings.ShareFileSettings.RequestTargetFolderName = "Requests";
            // The token expired an hour ago and carries revoked values, so sign-in must try a
            // refresh, and that refresh is refused.
            Settings.AuthSettings.Token = new OAuthToken
            {
                AccessToken = "revoked", RefreshToken = "revoked", Subdomain = "acme", ApiControlPlane = "sharefile.com",
                ExpirationDate = DateTimeOffset.Now.AddHours(-1)
            };

            Assert.False(Login.LogIn().Result);

            Assert.False(Login.LoggedIn);
            Assert.True(Settings.AuthSettings.IsTokenEmpty);
            Assert.NotEqual("Requests", Settings.ShareFileSettings.RequestTargetFolderName);
            Assert.False(ioc.GetInstance<ILifecycleService>().AddinIsEnabled);
            // LoginService shows its own error dialog; the token-expired message is not sent on this path.
            Assert.Single(dialogs, a => a.Method.DeclaringType.DeclaringType == typeof(LoginService));
            Assert.False(expired);
        }

        [Fact]
        public void SignOutClearsTheStoredTokenAndSettings()
        {
            Settings.AuthSettings.Token = IssueToken();
            Assert.True(Login.LogIn().Result);

            Login.LogOut(true);

            Assert.False(Login.LoggedIn);
            Assert.False(ioc.GetInstance<ILifecycleService>().AddinIsEnabled);
            // ZoneCredentialsRemoved turns true only when RemoveAllStoredZoneCredentials is called
            // on the fake registry.
            Assert.True(registry.ZoneCredentialsRemoved);
            // LogOut reloads the settings from the store, so these are what the next start reads.
            Assert.True(Settings.AuthSettings.IsTokenEmpty);
            Assert.Null(Settings.ShareFileSettings.User.Id);
        }

        [Fact]
        public void VdaEnvironmentSignsInWithAFreshExchangeNotTheStoredToken()
        {
            const string ssoKey = @"HKEY_CURRENT_USER\Software\ShareFile\SSO";
            // These are the real current-user registry values from before the test, which may be
            // null, kept so the finally block can restore them.
            object subdomain = Registry.GetValue(ssoKey, "subdomain", null), apiCp = Registry.GetValue(ssoKey, "apicp", null);
            var server = new TokenEndpointServer(new X509Certificate2(TokenEndpointServer.DefaultPfxPath, TokenEndpointServer.DefaultPfxPassword));
            Registry.SetValue(ssoKey, "subdomain", "acme");
            // The value that server.Start returns, with port 0 passed to it, is appended after a
            // colon in host:port form.
            Registry.SetValue(ssoKey, "apicp", "vda-sso.test:" + server.Start(IPAddress.Loopback, 0));
            Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", "0123456789abcdef0123456789abcdef");
            registry.IsVdaEnvironment = true;
            // A token is saved to the VDA storage beforehand, so the last assert can show that
            // sign-in did not simply reuse it.
            ioc.GetInstance<IVdaSsoTokenStorageProvider>().SaveAsync(IssueToken()).Wait();

            // The finally block stops the server and restores the environment and registry even
            // when LogIn throws. The asserts on the result come after it.
            try
            {
                Assert.True(Login.LogIn().Result);
            }
            finally
            {
                server.Stop();
                Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", null);
                // A value that was missing before the test is written back as an empty string; it
                // is not removed.
                Registry.SetValue(ssoKey, "subdomain", subdomain ?? "");
                Registry.SetValue(ssoKey, "apicp", apiCp ?? "");
            }

            Assert.Equal(OAuthTokenSource.VdaSso, Settings.AuthSettings.OAuthTokenSource);
            Assert.NotEqual(ioc.GetInstance<IVdaSsoTokenStorageProvider>().LoadAsync().Result.AccessToken, Settings.AuthSettings.Token.AccessToken);
        }

        [Fact]
        public void PreconfiguredSsoSubdomainSignsInWithTheIdentityProvidersAssertion()
        {
            // Port 0 lets the OS pick a free port, which is then read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            registry.SsoConfiguration.Subdomain = "acme";
            registry.SsoConfiguration.AppCP = "vda-sso.test:" + port;
            // The identity provider's answer: a page whose form posts the assertion back to /saml/acs.
            var request = Task.Run(() => AnswerOnce(listener,
                $"<form method=\"post\" action=\"https://acme.vda-sso.test:{port}/saml/acs\"><input type=\"hidden\" name=\"SAMLResponse\" value=\"assertion-1\"/></form>"));

            try
            {
                Assert.True(Login.LogIn().Result);
            }
            finally
            {
                // If AnswerOnce is still blocked in AcceptTcpClient, stopping the listener makes
                // it throw, and that surfaces through request.Result.
                listener.Stop();
            }

            // request.Result is the raw request head. The trailing space ends the request target
            // before the HTTP version.
            Assert.StartsWith("GET /saml/login?profile=active ", request.Result);
            Assert.Equal(OAuthTokenSource.SamlIntegrated, Settings.AuthSettings.OAuthTokenSource);
            Assert.Equal("acme", Settings.AuthSettings.Token.Subdomain);
        }

        /// <summary>Answers one TLS request with the page; returns the request line.</summary>
        private static string AnswerOnce(TcpListener listener, string page)
        {
            // This blocks until exactly one client connects and handles only that connection.
            using (var client = listener.AcceptTcpClient())
            using (var ssl = new SslStream(client.GetStream()))
            {
                // The server runs TLS 1.2 only, asks for no client certificate and skips
                // revocation checks.
                ssl.AuthenticateAsServer(new X509Certificate2(TokenEndpointServer.DefaultPfxPath, TokenEndpointServer.DefaultPfxPassword),
                    false, SslProtocols.Tls12, false);
                var head = new StringBuilder();
                // The head is read one byte at a time until the blank line that ends the headers.
                // Any request body is left unread.
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    head.Append((char)ssl.ReadByte());
                }
                var body = Encoding.UTF8.GetBytes(page);
                // Content-Length is the UTF-8 byte count of the page, not its character count.
                // Connection: close tells the client not to reuse the socket.
                ssl.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n"));
                ssl.Write(body);
                return head.ToString();
            }
        }

        private class Connected : IConnectionService
        {
            /// <summary>
            /// The empty add and remove accessors mean subscribers are silently dropped, so no
            /// connection change ever reaches them.
            /// </summary>
            public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged { add { } remove { } }
            public bool IsConnected() => true;
            public void EvaluateConnectionState() { }
        }

        private class DismissedWebPop : IWebPopAuthTokenProvider
        {
            public Task<OAuthToken> GetOAuthToken() => throw new WebPopCanceledException();
        }

        private class RecordingDelayedActions : IDelayedActionService
        {
            private readonly List<System.Action> actions;
            public RecordingDelayedActions(List<System.Action> actions) => this.actions = actions;

            /// <summary>
            /// The action is recorded, not run, and a completed task is returned, so callers see
            /// the queue as finished at once.
            /// </summary>
            public Task ExecuteAsync(System.Action action)
            {
                actions.Add(action);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Actions that need an Outlook window are discarded without running.
            /// </summary>
            public Task ExecuteWithContextAsync(OutlookWindowType windowType, Action<MailItem> action) => Task.CompletedTask;
        }

        /// <summary>The machine's registry as the tests set it (Mono keeps the real one in the profile).</summary>
        private class TestRegistry : IRegistryService
        {
            public bool ZoneCredentialsRemoved { get; private set; }
            public SsoConfiguration SsoConfiguration { get; } = new SsoConfiguration();
            public InstallContext InstallContext => default;
            public bool IsVdaEnvironment { get; set; }
            public int WebPopDialogCanceledCount { get; set; }
            public bool CanDisplayAttachmentConversionDialog { get; set; }
            public string OsVersion => null;
            public string GetWhatsNewVersion() => null;
            public void SetWhatsNewVersion(Version version) { }
            /// <summary>
            /// No registry root key is ever available from this fake; callers always receive null.
            /// </summary>
            public RegistryKey GetSfolpRootKey(bool writable = false) => null;
            public int? UploadTimeoutMs => null;
            public int? UploadChunkSizeKb => null;
            public void AddToDoNotDisableList() { }
            /// <summary>
            /// This only records the call, so tests can assert that sign-out asked for zone
            /// credentials to be removed.
            /// </summary>
            public void RemoveAllStoredZoneCredentials() => ZoneCredentialsRemoved = true;
            public string DeviceId { get; set; }
            public bool CanDisplayShareLatestInfoDialog { get; set; }
        }
    }
}
