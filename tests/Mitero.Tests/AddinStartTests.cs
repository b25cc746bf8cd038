using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Office.Interop.Outlook.InMemory;
using Microsoft.Win32;
using Mitero.Services;
using VdaTokenEndpoint;
using Xunit;

namespace Mitero.Tests
{
    /// <summary>
    /// The add-in's start in the in-memory Outlook, as the example host does it. Sign-in takes the VDA SSO path
    /// against the token endpoint stand-in (started here, as in TokenExchangerTests) and the cloud stand-in.
    /// </summary>
    public sealed class AddinStartTests : IDisposable
    {
        const string SsoKey = @"HKEY_CURRENT_USER\Software\ShareFile\SSO";
        const string VdaKey = @"SOFTWARE\Obrotro\Versions\Obrotro Virtual Desktop Agent";

        /// <summary>
        /// A folder unique to each test instance; the appdata and cloud folders set in the
        /// constructor both sit under it.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "mitero-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so these four read the values as
        /// they were before the constructor overwrites them, and Dispose writes them back.
        /// </summary>
        readonly string savedAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);
        readonly string savedCloudRoot = Environment.GetEnvironmentVariable("MITERO_CLOUD_ROOT");
        readonly object savedSubdomain = Registry.GetValue(SsoKey, "subdomain", null);
        readonly object savedApiCp = Registry.GetValue(SsoKey, "apicp", null);
        readonly TokenEndpointServer server;
        readonly bool vdaKeyWasThere;

        public AddinStartTests()
        {
            server = new TokenEndpointServer(new X509Certificate2(TokenEndpointServer.DefaultPfxPath, TokenEndpointServer.DefaultPfxPassword));
            // Port 0 takes a free port, and the port actually bound is written into the apicp
            // value below.
            int port = server.Start(IPAddress.Loopback, 0);
            Registry.SetValue(SsoKey, "subdomain", "acme");
            // The control plane value carries the port returned by Start, so it names the endpoint
            // started above.
            Registry.SetValue(SsoKey, "apicp", $"vda-sso.test:{port}");
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                // Recorded so that Dispose deletes the agent key only when this test created it.
                vdaKeyWasThere = machine.OpenSubKey(VdaKey) != null;
                // Only the key's presence is set up, so the returned key is disposed at once.
                machine.CreateSubKey(VdaKey).Dispose();
            }

            // 32 characters, the shortest handle the endpoint's format accepts (32 to 256 letters,
            // digits, '-' or '_').
            Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", "0123456789abcdef0123456789abcdef");
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable("MITERO_CLOUD_ROOT", Path.Combine(root, "cloud"));
        }

        public void Dispose()
        {
            // Stopping the listener ends its accept loop, because AcceptTcpClient then throws.
            server.Stop();
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (!vdaKeyWasThere)
                {
                    machine.DeleteSubKeyTree(VdaKey, false);
                }
            }

            // A registry value that was absent before the test is written back as an empty string,
            // not removed.
            Registry.SetValue(SsoKey, "subdomain", savedSubdomain ?? "");
            Registry.SetValue(SsoKey, "apicp", savedApiCp ?? "");
            Environment.SetEnvironmentVariable("VDA_SSO_HANDLE", null);
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, savedAppData);
            Environment.SetEnvironmentVariable("MITERO_CLOUD_ROOT", savedCloudRoot);
            if (Directory.Exists(root))
            {
                // A folder that cannot be deleted yet is left behind and does not fail the test.
                try { Directory.Delete(root, true); } catch (IOException) { } // a background write may still hold the folder
            }
        }

        [Fact]
        public void SignInEnablesTheRibbonAndShutdownStopsTheLoops()
        {
            // No main-thread queue: the module's messages are handled at once, on the caller's thread.
            SynchronizationContext.SetSynchronizationContext(null);
            // RaiseStartup is given an in-memory Outlook application for the signed-in address.
            var module = new AddinModule();
            module.RaiseStartup(new ApplicationObject("user@example.com"));

            // The module registers itself as the ribbon controls, so the signed-out state can be
            // read straight from its buttons.
            Assert.Same(module, ServiceLocator.Current.GetInstance<IRibbonControls>());
            Assert.False(module.ExplorerRibbonAttachMenu.Enabled);
            Assert.False(module.ExplorerRibbonEncryptGroup.Visible);
            Assert.Equal(Localization.Localized.Log_In, module.ExplorerRibbonOptionsButton.Caption);

            // Blocking on Result works here because no synchronization context is set, so no
            // continuation waits for this thread.
            Assert.True(ServiceLocator.Current.GetInstance<ILoginService>().LogIn().Result);
            Assert.True(module.ExplorerRibbonAttachMenu.Enabled);
            Assert.True(module.InspectorRibbonRequestSplitButton.Enabled);
            Assert.Equal(Localization.Localized.RibbonPluginOptions, module.ExplorerRibbonOptionsButton.Caption);
            // UploadLoop reads the service's private timer by reflection, because the loop's
            // running state is not public.
            Assert.True(UploadLoop().Enabled);

            // Shutdown is expected both to stop the upload timer and to disable the ribbon again.
            module.RaiseShutdown();
            Assert.False(UploadLoop().Enabled);
            Assert.False(module.ExplorerRibbonAttachMenu.Enabled);
        }

        /// <summary>The upload service's loop timer.</summary>
        private static System.Timers.Timer UploadLoop() =>
            (System.Timers.Timer)typeof(UploadService).GetField("loopTimer", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(ServiceLocator.Current.GetInstance<IUploadService>());
    }
}
