using System;
using System.IO;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using Mitero.Auth;
using Mitero.Enums;
using Mitero.Services;
using Mitero.Settings;
using ShareFile.Api.Client.Models;
using Xunit;

namespace Mitero.Tests
{
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps each test's settings files apart.
        /// </summary>
        private readonly string appData = Path.Combine(Path.GetTempPath(), "mitero-settings-" + Guid.NewGuid().ToString("N"));
        private readonly string savedAppData = Environment.GetEnvironmentVariable(Globals.AppDataOverrideVariable);
        private readonly ILoggingService log;

        public SettingsTests()
        {
            // Set before any provider is built, so every provider in the test reads and writes
            // under this folder.
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, appData);
            var ioc = new SimpleIoc();
            ioc.Register<ILoggingService>(() => new LoggingService("log.txt"));
            ioc.Register<IRegistryService, NoRegistry>();
            Ioc.ServiceLocator = ioc;
            // The logger comes from the container, so the providers share the same instance the
            // container holds.
            log = ioc.GetInstance<ILoggingService>();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(Globals.AppDataOverrideVariable, savedAppData);
            if (Directory.Exists(appData))
            {
                try { Directory.Delete(appData, true); } catch (IOException) { } // a background write may still hold the folder
            }
        }

        /// <summary>
        /// Mono keeps the registry in the user's profile, so the tests use none.
        /// </summary>
        private class NoRegistry : IRegistryService
        {
            /// <summary>
            /// The only member returning a real object; the other getters give null, false, zero or
            /// default.
            /// </summary>
            public SsoConfiguration SsoConfiguration { get; } = new SsoConfiguration();
            public InstallContext InstallContext => default;
            public bool IsVdaEnvironment => false;
            public int WebPopDialogCanceledCount { get; set; }
            public bool CanDisplayAttachmentConversionDialog { get; set; }
            public string OsVersion => null;
            public string GetWhatsNewVersion() => null;
            public void SetWhatsNewVersion(Version version) { }
            public RegistryKey GetSfolpRootKey(bool writable = false) => null;
            public int? UploadTimeoutMs => null;
            public int? UploadChunkSizeKb => null;
            public void AddToDoNotDisableList() { }
            public void RemoveAllStoredZoneCredentials() { }
            public string DeviceId { get; set; }
            public bool CanDisplayShareLatestInfoDialog { get; set; }
        }

        /// <summary>
        /// Each call makes a new configuration service and app config provider, so no state in
        /// memory is shared between providers.
        /// </summary>
        private SettingsProvider NewProvider() =>
            new SettingsProvider(log, new AppConfigSettingsProvider(new ConfigurationService(log), log));

        [Fact]
        public void SettingsAreReadBackByANewProviderAndComeBackFromTheUsersStash()
        {
            var first = NewProvider();
            // Holds only because the folder is new for this instance.
            Assert.True(first.FirstTimeStartDetected);
            // Set returns a new setting and leaves the old one unchanged (see the second test), so
            // the result has to be assigned back.
            first.OutlookSettings.LinkExpiration = first.OutlookSettings.LinkExpiration.Set(Expiration.OneWeek);
            // Each settings group is saved on its own. The second provider can only read back
            // groups that were saved.
            first.OutlookSettings.Save();
            first.ShareFileSettings.User = new AccountUser { Id = "user-1" };
            first.ShareFileSettings.RequestTargetFolderName = "Requests";
            first.ShareFileSettings.Save();
            first.PluginSettings.SkipWorkflowHelp[WorkflowType.Approval] = true;
            first.PluginSettings.Save();

            var second = NewProvider();
            // The first provider's saves left files behind, so this start is no longer the first.
            Assert.False(second.FirstTimeStartDetected);
            Assert.Equal(Expiration.OneWeek, (Expiration)second.OutlookSettings.LinkExpiration.Value);
            Assert.Equal("Requests", second.ShareFileSettings.RequestTargetFolderName);
            Assert.True(second.PluginSettings.SkipWorkflowHelp[WorkflowType.Approval]);
            // The instance ID is read back rather than made anew for each provider.
            Assert.Equal(first.PluginSettings.InstanceID, second.PluginSettings.InstanceID);

            // Stash, reset, then reinitialize: afterwards the user ID is null and link expiry is
            // back at SixMonths. The workflow help flag survives the reset.
            second.StashSettings();
            second.ResetSettings();
            second.InitializeProviders();
            Assert.Null(second.ShareFileSettings.User.Id);
            Assert.Equal(Expiration.SixMonths, (Expiration)second.OutlookSettings.LinkExpiration.Value);
            Assert.True(second.PluginSettings.SkipWorkflowHelp[WorkflowType.Approval]);

            var third = NewProvider();
            // Restores what was stashed for "user-1", so the user and the OneWeek expiry come back
            // in a provider that never saw them.
            third.UnstashSettings("user-1");
            Assert.Equal("user-1", third.ShareFileSettings.User.Id);
            Assert.Equal(Expiration.OneWeek, (Expiration)third.OutlookSettings.LinkExpiration.Value);
        }

        [Fact]
        public void LockedServerValueWinsThenLocalValueThenServerValueThenFallback()
        {
            // The arguments are stored local data, the server setting (not locked, value "server")
            // and the fallback. With no local data, Value is the server's "server".
            var unset = new Setting<string>(null, new RemoteSetting<string>(false, "server"), "fallback");
            var local = unset.Set("mine");
            Assert.Equal("server", unset.Value);
            Assert.Equal("mine", local.Value);
            Assert.True(local.IsLocal);
            // Reset drops the local "mine" and falls back to the server value, leaving nothing
            // set.
            Assert.Equal("server", local.Reset().Value);
            Assert.False(local.Reset().IsSet);
            // Setting a value equal to the server's does not count as local.
            Assert.False(unset.Set("server").IsLocal);

            // ToSettingData carries the local "mine" into a new setting. Because the server value
            // is locked, "server" wins and the user cannot configure the setting.
            var locked = new Setting<string>(local.ToSettingData(), new RemoteSetting<string>(true, "server"), "fallback");
            Assert.Equal("server", locked.Value);
            Assert.False(locked.CanConfigure);
            Assert.False(locked.IsLocal);

            // A locked server setting with a null value does not lock. Value falls to "fallback"
            // and the setting stays configurable.
            var noServerValue = new Setting<string>(null, new RemoteSetting<string>(true, null), "fallback");
            Assert.Equal("fallback", noServerValue.Value);
            Assert.True(noServerValue.CanConfigure);
        }
    }
}
