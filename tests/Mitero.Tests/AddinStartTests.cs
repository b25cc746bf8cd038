using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Office.Interop.Outlook.InMemory;
using Mitero.Services;
using Xunit;

namespace Mitero.Tests
{
    /// <summary>
    /// The add-in's start in the in-memory Outlook, as the example host does it, against the cloud stand-in.
    /// </summary>
    public class AddinStartTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "mitero-start-" + Guid.NewGuid().ToString("N"));
        private readonly string savedAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);
        private readonly string savedCloudRoot = Environment.GetEnvironmentVariable("MITERO_CLOUD_ROOT");

        public AddinStartTests()
        {
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, Path.Combine(root, "appdata"));
            Environment.SetEnvironmentVariable("MITERO_CLOUD_ROOT", Path.Combine(root, "cloud"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, savedAppData);
            Environment.SetEnvironmentVariable("MITERO_CLOUD_ROOT", savedCloudRoot);
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void StartupDisablesTheRibbonUntilEnabledAndShutdownStopsTheLoops()
        {
            // No main-thread queue: the module's messages are handled at once, on the caller's thread.
            SynchronizationContext.SetSynchronizationContext(null);
            var module = new AddinModule();
            module.RaiseStartup(new ApplicationObject("user@example.com"));

            Assert.Same(module, ServiceLocator.Current.GetInstance<IRibbonControls>());
            Assert.Same(module, ServiceLocator.Current.GetInstance<IOutlookMessaging>());
            Assert.False(module.ExplorerRibbonAttachMenu.Enabled);
            Assert.False(module.ExplorerRibbonEncryptGroup.Visible);
            Assert.Equal(Localization.Localized.Log_In, module.ExplorerRibbonOptionsButton.Caption);

            // What a successful sign-in ends with (LoginService -> LifecycleService.Enable).
            ServiceLocator.Current.GetInstance<ILifecycleService>().Enable();
            Assert.True(ServiceLocator.Current.GetInstance<ILifecycleService>().AddinIsEnabled);
            Assert.True(module.ExplorerRibbonAttachMenu.Enabled);
            Assert.True(module.InspectorRibbonRequestSplitButton.Enabled);
            Assert.Equal(Localization.Localized.RibbonPluginOptions, module.ExplorerRibbonOptionsButton.Caption);
            Assert.True(UploadLoop().Enabled);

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
