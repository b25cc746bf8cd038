/*
 * Runs the token exchanger's services against a token endpoint server started on a free loopback
 * port. The constructor records the SSO registry values and two environment variables. It points
 * subdomain and apicp at the server, points the cloud root and app data at a fixed temporary
 * folder, empties that folder, and registers the add-in's services. Each test sets VDA_SSO_HANDLE
 * and then checks what reaches the token file or the token provider. Dispose stops the server,
 * clears the handle, and restores the variables and registry values before removing the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using Mitero.Auth.VdaSSO;
using Mitero.VdaTokenExchanger.Services;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using VdaTokenEndpoint;
using Xunit;

namespace Mitero.Tests
{
    /// <summary>
    /// Runs the token exchanger's own services against the token endpoint stand-in, started here
    /// on a free port. Needs what stubs/VdaTokenEndpoint/start.sh --setup-only makes (test.sh runs it).
    /// </summary>
    public sealed class TokenExchangerTests : IDisposable
    {
        const string SsoKey = @"HKEY_CURRENT_USER\Software\ShareFile\SSO";
        /// <summary>
        /// Thirty-two hex characters, a handle the exchange accepts, whereas "too-short" is
        /// refused.
        /// </summary>
        const string WellFormedHandle = "0123456789abcdef0123456789abcdef";
        static readonly string Temp = Path.Combine(Path.GetTempPath(), "mitero-vda-tests");
        /// <summary>
        /// The tests read this file directly; its path lies under Temp, which is also the app data
        /// override.
        /// </summary>
        static readonly string TokenFile = Path.Combine(Temp, "Mitero", "vdasso.token");

        readonly TokenEndpointServer server;
        /// <summary>
        /// Registry.GetValue returns null here when the value is missing, which Dispose turns into
        /// an empty string.
        /// </summary>
        readonly object oldSubdomain = Registry.GetValue(SsoKey, "subdomain", null);
        readonly object oldApiCp = Registry.GetValue(SsoKey, "apicp", null);
        readonly string oldCloudRoot = Environment.GetEnvironmentVariable("MITERO_CLOUD_ROOT");
        readonly string oldAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);
        readonly SimpleIoc ioc = new SimpleIoc();

        public TokenExchangerTests()
        {
            server = new TokenEndpointServer(new X509Certificate2(TokenEndpointServer.DefaultPfxPath, TokenEndpointServer.DefaultPfxPassword));
            // Port 0 lets the system pick a free port; Start returns the one chosen, which goes
            // into apicp.
            int port = server.Start(IPAddress.Loopback, 0);
            Registry.SetValue(SsoKey, "subdomain", "acme");
            Registry.SetValue(SsoKey, "apicp", $"vda-sso.test:{port}");
            Environment.SetEnvironmentVariable("MITERO_CLOUD_ROOT", Path.Combine(Temp, "files"));
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Temp);
            // Clears any token file left by an earlier test, since Temp is the same path every
            // time. This happens before services are registered.
            if (Directory.Exists(Temp))
                Directory.Delete(Temp, true);
            new ServiceRegister().RegisterServices(ioc);
        }

        public void Dispose()
        {
            server.Stop();
            // Clearing the handle keeps it from reaching the next test, which sets its own.
            Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", null);
            Environment.SetEnvironmentVariable("MITERO_CLOUD_ROOT", oldCloudRoot);
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, oldAppData);
            // Registry.SetValue does not take a null value, so a value that was missing before
            // comes back as an empty string.
            Registry.SetValue(SsoKey, "subdomain", oldSubdomain ?? "");
            Registry.SetValue(SsoKey, "apicp", oldApiCp ?? "");
            // DirectoryNotFoundException derives from IOException, so a folder that is already
            // gone is ignored too.
            try { Directory.Delete(Temp, true); } catch (IOException) { } // a background write may still hold the folder
        }

        [Fact]
        public async Task ExchangeStoresTheIssuedTokenEncrypted()
        {
            Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", WellFormedHandle);
            // Only a handle of the right form leads to a token being issued and stored.
            await ioc.GetInstance<ITokenExchanger>().ExchangeAsync();

            OAuthToken token = await ioc.GetInstance<IVdaSsoTokenStorageProvider>().LoadAsync();
            Assert.True(token.ExpirationDate > DateTimeOffset.Now);
            // The access token text does not appear in the raw file, while LoadAsync can still
            // read it back, so the file holds it in another form.
            Assert.DoesNotContain(token.AccessToken, File.ReadAllText(TokenFile));
        }

        [Theory]
        [InlineData("too-short")]
        [InlineData(null)]
        public async Task RefusedOrMissingHandleStoresNothing(string handle)
        {
            // A null value removes the variable, so the null case covers a handle that is missing
            // altogether.
            Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", handle);
            await ioc.GetInstance<ITokenExchanger>().ExchangeAsync();
            Assert.False(File.Exists(TokenFile));
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(-1, false)]
        public async Task StoredTokenIsUsedOnlyWhileUnexpired(int hours, bool used)
        {
            Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", WellFormedHandle);
            // With hours = 1 the stored token expires an hour from now; with -1 it expired an hour
            // ago.
            await ioc.GetInstance<IVdaSsoTokenStorageProvider>().SaveAsync(
                new OAuthToken { AccessToken = "stored", ExpirationDate = DateTimeOffset.Now.AddHours(hours) });

            // tryLoadFromFile lets the provider use the stored token. When the token has expired,
            // the provider returns a different token, so "stored" is not used.
            OAuthToken token = await ioc.GetInstance<IVdaSsoTokenProvider>().GetOAuthToken(tryLoadFromFile: true);
            Assert.Equal(used, token.AccessToken == "stored");
        }
    }
}
