/*
 * Runs the add-in's automatic and user-started updates by wrapping a NetSparkle updater, and
 * tracks update state across that library's callbacks. The constructor applies registry overrides,
 * starts a two-hour timer that raises the canary version ceiling from the account API, and
 * schedules the post-update info icon. It builds the updater only for per-user installs. Each time
 * the connection comes back, the updater is torn down and rebuilt so that current proxy settings
 * apply, and then the check loop restarts. The flags updateInProgress, updateOccurred and
 * manualUpdate are shared between CheckForUpdatesAsync and the event handlers: they block
 * overlapping checks and decide which dialog message is sent. Dispose removes every subscription
 * made by the constructor and by CreateNetSparkleUpdater.
 */
using Mitero.Enums;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Messages;
using Mitero.Services.Connection;
using Mitero.Settings.Legacy;
using Mitero.Utility;
using Mitero.Wpf.Dialogs.WhatsNew;
using Mitero.Wpf.Messages;
using Mitero.Wpf.ViewModels.WhatsNew;
using Microsoft.Win32;
using ShareFile.Api.Client;
using ShareFile.Client.Windows.NetSparkle;
using JalvaRa.Network;
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace Mitero.Services
{
    public class UpdateService : IUpdateService, IDisposable
    {
        private const string LogPrefix = "[UpdateService]";
        /// <summary>
        /// Registry value names read by LoadRegistryOverrides under the root key. Each one can only
        /// replace a default or turn a feature off; none of them can turn a feature back on.
        /// </summary>
        private const string DsaRegistryValueName = "DisableRequireDSASignature";
        private const string AppCastRegistryValueName = "AppCastUrl";
        private const string CanaryRegistryValueName = "MaxCanaryVersion";
        private const string UpdateEnabledRegistryValueName = "AutoUpdateInstalled";

        private readonly ILoggingService loggingService;
        private readonly ISettingsProvider settingsProvider;
        private readonly IRegistryService registryService;
        private readonly IDelayedActionService delayedActionService;
        private readonly IRibbonService ribbonService;
        private readonly ILoginService loginService;
        private readonly IConnectionService connectionService;
        private readonly ILifecycleService lifecycleService;
        /// <summary>
        /// Ticks every LoopFrequency and keeps ticking, because AutoReset defaults to true for
        /// System.Timers.Timer. The first refresh therefore happens two hours after construction,
        /// not at once.
        /// </summary>
        private readonly System.Timers.Timer CanaryVersionRefreshTimer;
        /// <summary>
        /// Created only when updates are allowed and the installed-info icon should show. Otherwise
        /// it stays null, which is why Dispose checks it.
        /// </summary>
        private readonly System.Timers.Timer DisplayUpdateInstalledTimer;

        /// <summary>
        /// Null until CreateNetSparkleUpdater runs, and null again after DisposeNetSparkle, so
        /// callers use ?. or null checks.
        /// </summary>
        private NetSparkle netSparkleUpdater;
        private NetSparkleConfiguration netSparkleConfig;

        private bool disposedValue;

        // Default URL points to PROD content.
        private string appCastUrl = "http://updates.example/downloads/outlookplugin/updates2.xml";

        /// <summary>
        /// Seeded from saved settings, then possibly replaced by a registry override. After that,
        /// RefreshCanaryVersionAsync only ever raises it.
        /// </summary>
        private Version maxCanaryVersion;
        private bool disableDsaCheck;
        /// <summary>
        /// Set while a check, download or install is under way; StartUpdateLoop and
        /// CheckForUpdatesAsync do nothing while it is true.
        /// </summary>
        private bool updateInProgress;
        /// <summary>
        /// Becomes true only after a successful install and is cleared only by a failed one, so
        /// after success no further checks start for the life of this instance.
        /// </summary>
        private bool updateOccurred;
        private string availableUpdateVersion = string.Empty;
        private string availableUpdateReleaseNotes = string.Empty;
        /// <summary>
        /// True only after a user-started check begins an install. The install-completed handler
        /// reads it to choose whether to send a result dialog message, then clears it.
        /// </summary>
        private bool manualUpdate;

        /// <summary>
        /// Fixed at construction from the install context: true only for per-user installs.
        /// </summary>
        public bool UpdateAllowed { get; }

        /// <summary>
        /// Stays true unless the legacy registry value is exactly 0.
        /// </summary>
        public bool AutoUpdateEnabled { get; private set; } = true;

        /// <summary>
        /// Used both as the canary timer interval (7,200,000 ms) and as the updater's check
        /// frequency.
        /// </summary>
        private static readonly TimeSpan LoopFrequency = TimeSpan.FromHours(2);
        /// <summary>
        /// The field initializer can only reference a static method, so the path is built by
        /// BuildLogFilePath on first use. That first use creates the temp folder, and the path is
        /// then reused by every later updater configuration.
        /// </summary>
        private readonly Lazy<string> lazyLogFilePath = new Lazy<string>(BuildLogFilePath);

        public UpdateService(
            ILoggingService loggingService,
            ISettingsProvider settingsProvider,
            IRegistryService registryService,
            IDelayedActionService delayedActionService,
            IRibbonService ribbonService,
            ILoginService loginService,
            IConnectionService connectionService,
            ILifecycleService lifecycleService)
        {
            this.loggingService = loggingService;
            this.settingsProvider = settingsProvider;
            this.registryService = registryService;
            this.delayedActionService = delayedActionService;
            this.ribbonService = ribbonService;
            this.loginService = loginService;
            this.lifecycleService = lifecycleService;
            this.connectionService = connectionService;

            // Subscribe to connection changed event
            this.connectionService.ConnectionChanged += ConnectionChanged;

            // Read before LoadRegistryOverrides so that a registry canary version takes precedence
            // over the saved one.
            this.maxCanaryVersion = settingsProvider.ShareFileSettings.MaxCanaryVersion;

            // This is a static event, so it would keep this instance reachable and keep routing
            // library logs here until Dispose unsubscribes.
            NetSparkleLogging.LogEvent += NetSparkleLogging_LogEvent;

            // According to Microsoft documentation, MSIX packages are always installed per user, even if
            // installed by an admin.
            UpdateAllowed = registryService.InstallContext == InstallContext.PerUser;

            // Handle WorkspaceHelper migration. Better done by Plugin.cs but we don't have a proper
            // dependency chain there so we're going to try to manage this ourselves.
            if (UpdateAllowed)
            {
                WorkspaceHelper.MigrateAutoUpdateRegistryEntries();
            }

            // Must run before CreateNetSparkleUpdater, whose configuration captures appCastUrl,
            // maxCanaryVersion and disableDsaCheck, and before any StartUpdateLoop call reads
            // AutoUpdateEnabled.
            LoadRegistryOverrides();

            // Started whether or not updates are allowed; RefreshCanaryVersionAsync itself skips
            // the API call when offline.
            CanaryVersionRefreshTimer = new System.Timers.Timer(LoopFrequency.TotalMilliseconds);
            CanaryVersionRefreshTimer.Elapsed += CanaryVersionRefreshTimer_Elapsed;
            CanaryVersionRefreshTimer.Start();

            // Check for and trigger the post-update dialog, if needed.
            if (settingsProvider.PluginSettings.WhatsNewVersion != null &&
                settingsProvider.PluginSettings.WhatsNewVersion < Globals.Version)
            {
                // This is reset here because the updater can be disposed and recreated several times per session, which would
                // reset our value without this.
                settingsProvider.PluginSettings.WhatsNewVersion = Globals.Version;
                // Persisted to both settings and the registry. For example, with a stored 1.2 and
                // a running 1.3, both become 1.3, so a later construction compares equal and skips
                // this block. A null stored version also skips it.
                registryService.SetWhatsNewVersion(Globals.Version);

                // Enable the Options button's "info" icon for 7 days.
                settingsProvider.PluginSettings.DisplayUpdateInstalledUntil = DateTime.Now.AddDays(7);
                // Saves the new version and the seven-day deadline together.
                settingsProvider.PluginSettings.Save();
            }

            if (UpdateAllowed)
            {
                CreateNetSparkleUpdater();

                // The Info icon shows only while logged in online and connected; otherwise
                // SetOptionButtonIcon changes nothing.
                if (settingsProvider.PluginSettings.ShouldDisplayUpdateInstalled)
                {
                    SetOptionButtonIcon(OptionsButtonState.Info);

                    // The interval is the time left until the deadline. If
                    // DisplayUpdateInstalledUntil is three days away, it is about 259,200,000 ms.
                    // AutoReset false makes it fire once, which returns the icon to Normal.
                    DisplayUpdateInstalledTimer = new System.Timers.Timer(
                        (settingsProvider.PluginSettings.DisplayUpdateInstalledUntil - DateTime.Now).TotalMilliseconds)
                    {
                        AutoReset = false
                    };
                    DisplayUpdateInstalledTimer.Elapsed += DisplayUpdateInstalledTimer_Elapsed;
                    DisplayUpdateInstalledTimer.Start();
                }
            }
        }

        private void CreateNetSparkleUpdater()
        {
            // The configuration captures the current override fields. The proxy comes from the
            // saved configuration at this moment, which is why ConnectionChanged rebuilds
            // everything.
            netSparkleConfig = new NetSparkleConfiguration(
                appCastUrl,
                null,
                Assembly.GetExecutingAssembly())
            {
                CanaryMaxVersion = maxCanaryVersion,
                EnableSilentMode = true,
                InstallerMsiCommandLineArgs = $"/qn UPDATE=1 WEBVIEW2INSTALL=2 /l*v \"{LogFilePath}\"",
                InstallerExeCommandLineArgs = $"InstallWebView2=2 /quiet /norestart /log \"{LogFilePath}\"",
                RequireDsaSignatureCheck = !disableDsaCheck,
                DsaPublicKeyInReferenceAssembly = true,
                RestartAppAfterUpdate = false,
                WaitForInstallerCompletion = true,
                WebProxy = new ProxyConfiguration().GetProxyFromSavedConfig()
            };

            netSparkleUpdater = new NetSparkle(netSparkleConfig);
            // These three subscriptions must match the three removals in DisposeNetSparkle, or the
            // handlers would keep running on discarded updaters.
            netSparkleUpdater.UpdateAvailableEvent += NetSparkleUpdater_UpdateAvailableEvent;
            netSparkleUpdater.InstallCompletedEvent += NetSparkleUpdater_InstallCompletedEvent;
            netSparkleUpdater.DownloadCompletedEvent += NetSparkleUpdater_DownloadCompletedEvent;
            loggingService.Info($"{LogPrefix} Initialized, using appCastUrl={appCastUrl}");
        }

        private void ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            // A disconnect does nothing here; the existing updater and loop are left as they are.
            if (e.IsConnected)
            {
                // Dispose old updater and recreate it to ensure the latest proxy settings are used.
                DisposeNetSparkle();
                // The old updater is disposed before the new one is created, so its loop is
                // stopped and its handlers are unhooked before a second updater can raise events.
                CreateNetSparkleUpdater();
                StartUpdateLoop();
            }
        }

        private void LoadRegistryOverrides()
        {
            // Check for registry overrides on app cast URL, canary version and DSA signature validation.
            using (var rootKey = registryService.GetSfolpRootKey(false))
            {
                // With no root key, every default stays in effect; the using block still disposes
                // the key when one exists.
                if (rootKey == null)
                {
                    return;
                }

                // Override the appcast URL if there's a corresponding registry entry.
                var overrideAppCastUrl = rootKey.GetValue(AppCastRegistryValueName) as string;
                // String values count only when they are not empty or whitespace; otherwise the
                // default URL is kept.
                if (!String.IsNullOrWhiteSpace(overrideAppCastUrl))
                {
                    this.appCastUrl = overrideAppCastUrl;
                    loggingService.Info($"{LogPrefix} Using override AppCast URL from registry: {this.appCastUrl}");
                }

                // Override the canary version if there's a corresponding registry entry.
                var maxCanaryVersionString = rootKey.GetValue(CanaryRegistryValueName) as string;
                if (!String.IsNullOrWhiteSpace(maxCanaryVersionString))
                {
                    maxCanaryVersion = VersionHelper.SafeParse(maxCanaryVersionString);
                    loggingService.Info($"{LogPrefix} Using override canary version from registry: {maxCanaryVersion}");
                }

                // Override the DSA settings if there's a corresponding registry entry.
                var dsaRegistryValue = rootKey.GetValue(DsaRegistryValueName);
                // The value must be a DWORD equal to exactly 1. A string "1" or a DWORD 2 is not
                // an int equal to 1 and leaves the check enabled.
                if (dsaRegistryValue is int dsaOverride && dsaOverride == 1)
                {
                    this.disableDsaCheck = true;
                    loggingService.Info($"{LogPrefix} DSA signature check is disabled via registry setting.");
                }

                // Override the auto update if there's a corresponding registry entry.
                var updateEnabledValue = rootKey.GetValue(UpdateEnabledRegistryValueName);
                // Only a DWORD equal to exactly 0 disables auto update; a missing value or any
                // other value leaves it enabled.
                if (updateEnabledValue is int isUpdateOverridden && isUpdateOverridden == 0)
                {
                    this.AutoUpdateEnabled = false;
                    loggingService.Info($"{LogPrefix} AutoUpdate disabled via legacy registry setting");
                }
            }
        }

        private string LogFilePath => lazyLogFilePath.Value;

        /// <summary>
        /// Creates the temp subfolder first, because GetShortPathName needs an existing path. Any
        /// exception falls back to a bare file name.
        /// </summary>
        private static string BuildLogFilePath()
        {
            try
            {
                var tempPath = Path.Combine(Path.GetTempPath(), "ShareFile");
                Directory.CreateDirectory(tempPath);
                var pathBuilder = new StringBuilder(500);
                // On a nonzero result, the short (8.3) form written into the 500-character buffer
                // replaces the long path; a zero result keeps the long path.
                if (NativeMethods.GetShortPathName(tempPath, pathBuilder, 500) != 0)
                {
                    tempPath = pathBuilder.ToString();
                }

                // Msiexec replaces the {0} placeholders with the current datetime.
                // This is the format recommended https://learn.microsoft.com/en-us/troubleshoot/windows-server/installing-updating-and-upgrading/create-a-windows-installer-verbose-log-file#msiexeclv-command
                return Path.Combine(tempPath, "PluginUpdateLog_{0:yyyy-MM-dd}_{0:HH-mm-ss}.log");
            }
            catch (Exception ex)
            {
                // Gracefully handle any errors resolving a log file path by logging the error and using a generic log path.
                // This value may not be valid, and will fail the install, but there's not much more we can do here.
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to get temp path for installer logging");
                // A bare relative name with the same placeholders, resolved against whatever
                // directory the installer runs in.
                return "PluginUpdateLog_{0:yyyy-MM-dd}_{0:HH-mm-ss}.log";
            }
        }

        private void DisplayUpdateInstalledTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Runs once, when the seven-day window ends, and is still subject to the login and
            // connection check.
            SetOptionButtonIcon(OptionsButtonState.Normal);
        }

        private void SetOptionButtonIcon(OptionsButtonState optionsButtonState)
        {
            // Both conditions must hold, so offline or signed-out sessions never change the ribbon
            // icon.
            if (loginService.LoggedInOnline && connectionService.IsConnected())
            {
                ribbonService.SetOptionsButtonIcon(optionsButtonState);
            }
        }

        /// <summary>
        /// An exception escaping an async void method cannot be caught by the timer and is rethrown
        /// on the thread pool, so every failure is handled here.
        /// </summary>
        private async void CanaryVersionRefreshTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                await RefreshCanaryVersionAsync();
            }
            catch (TokenRevokedOrExpiredException ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to get canary version from API due to revoked/expired token.");
                // An expired or revoked token also asks the UI to show the token-expired dialog;
                // other failures are only logged.
                Messenger.Current.Send(new DisplayTokenExpiredDialogMessage());
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to get canary version from the API.");
            }
        }

        private async Task RefreshCanaryVersionAsync()
        {
            // Offline or signed-out sessions skip the API call entirely and leave the ceiling
            // unchanged.
            if (loginService.LoggedInOnline && connectionService.IsConnected())
            {
                var client = ServiceLocator.Current.GetInstance<IShareFileClient>();
                var account = await client.Accounts.Get()
                    .Expand("ToolInformation")
                    .ExecuteAsync();

                foreach (var item in account.ToolInformation)
                {
                    if (item.ToolName.Equals("olp", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the first tool entry named olp, compared case-insensitively, is
                        // used. For example, a current ceiling of 5.1 and an API value of 5.2
                        // raise the ceiling and save it, while 5.0 changes nothing.
                        var canaryUpdateVersion = VersionHelper.SafeParse(item.Version);
                        if (canaryUpdateVersion > maxCanaryVersion)
                        {
                            maxCanaryVersion = canaryUpdateVersion;
                            // The live updater, the field and the saved settings are updated
                            // together, so the new ceiling survives updater rebuilds and restarts.
                            netSparkleUpdater?.SetCanaryMaxVersion(canaryUpdateVersion);
                            settingsProvider.ShareFileSettings.MaxCanaryVersion = canaryUpdateVersion;
                            settingsProvider.ShareFileSettings.Save();
                        }

                        break;
                    }
                }
            }
        }

        public void StartUpdateLoop()
        {
            // All five conditions must hold. After one successful install, or while any update is
            // running, the loop stays stopped.
            if (lifecycleService.AddinIsEnabled &&
                UpdateAllowed &&
                AutoUpdateEnabled &&
                !updateOccurred &&
                !updateInProgress)
            {
                loggingService.Info($"{LogPrefix} Starting auto update loop.");
                netSparkleUpdater?.StartLoop(round: false, updateCheckFrequency: LoopFrequency);
            }
        }

        public void StopUpdateLoop()
        {
            loggingService.Info($"{LogPrefix} Stopping AutoUpdate loop.");
            // Unconditional, and a no-op when no updater exists.
            netSparkleUpdater?.StopLoop();
        }

        public async Task CheckForUpdatesAsync(IWin32Window parent)
        {
            if (UpdateAllowed && !updateOccurred && !updateInProgress)
            {
                loggingService.Info($"{LogPrefix} User initiated a check for updates.");
                // The loop is stopped and the flag is set before the first await, so neither the
                // loop nor a second click can start a parallel check during the canary refresh.
                StopUpdateLoop();
                updateInProgress = true;

                try
                {
                    await RefreshCanaryVersionAsync();
                }
                catch (TokenRevokedOrExpiredException ex)
                {
                    loggingService.Error(ex, $"{LogPrefix} Unable to get canary version from API due to revoked/expired token.");
                    Messenger.Current.Send(new DisplayTokenExpiredDialogMessage());
                    // A token failure aborts the check and restores the idle state. Any other
                    // refresh failure falls through and checks with the existing ceiling.
                    updateInProgress = false;
                    StartUpdateLoop();
                    return;
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, $"{LogPrefix} Unable to get canary version from the API.");
                }

                // Forget leaves the returned task unawaited, so the modal checking dialog is
                // queued while this method goes on to query the updater.
                delayedActionService.ExecuteAsync(() =>
                {
                    var checkingDialog = new WhatsNewHost(WhatsNewDialogMode.CheckingForUpdates);
                    checkingDialog.ShowDialog(parent);
                }).Forget();

                // A missing updater is treated the same as no update being available.
                if (netSparkleUpdater != null && netSparkleUpdater.IsUpdateRequired(out NetSparkleAppCastItem item))
                {
                    // Queue this ourselves since we control when the setup dialog is displayed.
                    availableUpdateVersion = item.Version;
                    availableUpdateReleaseNotes = item.ReleaseNotesLink;

                    loggingService.Info($"{LogPrefix} Update available ({availableUpdateVersion}), attempting install.");
                    netSparkleUpdater.DoUpdate(item);
                    // updateInProgress stays true here; the download-completed or
                    // install-completed handler clears it later.
                    manualUpdate = true;
                }
                else
                {
                    // The idle reset and loop restart are queued with the no-update message rather
                    // than run inline.
                    delayedActionService.ExecuteAsync(() =>
                    {
                        loggingService.Info($"{LogPrefix} No update available.");
                        Messenger.Current.Send(new WhatsNewDialogUpdateMessage(WhatsNewDialogMode.NoUpdateFound));
                        updateInProgress = false;
                        StartUpdateLoop();
                    }).Forget();
                }
            }
        }

        private void NetSparkleUpdater_UpdateAvailableEvent(object sender, UpdateAvailableEventArgs e)
        {
            // Raised by the background loop. manualUpdate is left unset, so a loop-driven install
            // ends without a result dialog message.
            StopUpdateLoop();
            updateInProgress = true;
            availableUpdateVersion = e.UpdateItem.Version;
            availableUpdateReleaseNotes = e.UpdateItem.ReleaseNotesLink;
            loggingService.Info($"{LogPrefix} Update available ({availableUpdateVersion}), attempting install.");
        }

        private void NetSparkleUpdater_InstallCompletedEvent(object sender, InstallCompletedEventArgs e)
        {
            if (e.Success)
            {
                // Once set, this blocks all later checks. Neither branch restarts the loop; only a
                // later StartUpdateLoop call does that, for example after reconnecting.
                updateOccurred = true;

                loggingService.Info($"{LogPrefix} Update was successful.");

                delayedActionService.ExecuteAsync(() =>
                {
                    if (manualUpdate)
                    {
                        manualUpdate = false;
                        loggingService.Info($"{LogPrefix} Displaying update install complete dialog to user.");
                        Messenger.Current.Send(new WhatsNewDialogUpdateMessage(WhatsNewDialogMode.UpdateAvailable));
                    }

                    updateInProgress = false;
                });
            }
            else
            {
                // On failure, the flags are cleared at once so that a new check may start, and
                // cleared again inside the queued action.
                updateOccurred = false;
                updateInProgress = false;

                loggingService.Error(e.Exception, $"{LogPrefix} Update failed.");

                delayedActionService.ExecuteAsync(() =>
                {
                    if (manualUpdate)
                    {
                        manualUpdate = false;
                        loggingService.Info($"{LogPrefix} Displaying update install failed dialog to user.");
                        Messenger.Current.Send(new WhatsNewDialogUpdateMessage(WhatsNewDialogMode.UpdateFailed));
                    }

                    updateInProgress = false;
                });
            }
        }

        private void NetSparkleUpdater_DownloadCompletedEvent(object sender, DownloadCompletedEventArgs e)
        {
            // Only failures are handled. Unlike the install handler, the failure message is sent
            // whether or not the user started the update.
            if (!e.Success)
            {
                loggingService.Error(e.Exception, $"{LogPrefix} Error downloading installer.");

                delayedActionService.ExecuteAsync(() =>
                {
                    Messenger.Current.Send(new WhatsNewDialogUpdateMessage(WhatsNewDialogMode.UpdateFailed));
                    updateInProgress = false;
                }).Forget();
            }
        }

        private void NetSparkleLogging_LogEvent(object sender, NetSparkleLoggingEventArgs e)
        {
            // Null arguments are ignored. Each library level maps to the logging method of the
            // same name, and any other level is dropped.
            if (e is null) return;

            if (e.Level == NetSparkleLogging.LogLevel.Fatal)
            {
                loggingService.Fatal(e.Exception, $"{LogPrefix} {e.Message}");
            }
            else if (e.Level == NetSparkleLogging.LogLevel.Error)
            {
                loggingService.Error(e.Exception, $"{LogPrefix} {e.Message}");
            }
            else if (e.Level == NetSparkleLogging.LogLevel.Warning)
            {
                loggingService.Warn(e.Exception, $"{LogPrefix} {e.Message}");
            }
            else if (e.Level == NetSparkleLogging.LogLevel.Info)
            {
                loggingService.Info(e.Exception, $"{LogPrefix} {e.Message}");
            }
            else if (e.Level == NetSparkleLogging.LogLevel.Debug)
            {
                loggingService.Debug(e.Exception, $"{LogPrefix} {e.Message}");
            }
            else if (e.Level == NetSparkleLogging.LogLevel.Trace)
            {
                loggingService.Trace(e.Exception, $"{LogPrefix} {e.Message}");
            }
        }

        private void DisposeNetSparkle()
        {
            // Handlers are removed and the loop is stopped before Dispose, so the old instance
            // raises nothing into this service afterwards.
            if (netSparkleUpdater != null)
            {
                // Unbind events before disposing.
                netSparkleUpdater.UpdateAvailableEvent -= NetSparkleUpdater_UpdateAvailableEvent;
                netSparkleUpdater.InstallCompletedEvent -= NetSparkleUpdater_InstallCompletedEvent;
                netSparkleUpdater.DownloadCompletedEvent -= NetSparkleUpdater_DownloadCompletedEvent;
                netSparkleUpdater.StopLoop();
                netSparkleUpdater.Dispose();
                netSparkleUpdater = null;
            }

            // Fields are nulled after disposal, so a repeated call, as happens when Dispose
            // follows a reconnection, does nothing.
            if (netSparkleConfig != null && !netSparkleConfig.IsDisposed)
            {
                netSparkleConfig.Dispose();
                netSparkleConfig = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second call a no-op. With disposing false, the instance is
            // only marked as disposed.
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unhooked first, so that a connection change arriving during teardown cannot
                    // rebuild the updater.
                    connectionService.ConnectionChanged -= ConnectionChanged;

                    if (CanaryVersionRefreshTimer != null)
                    {
                        CanaryVersionRefreshTimer.Stop();
                        CanaryVersionRefreshTimer.Elapsed -= CanaryVersionRefreshTimer_Elapsed;
                        CanaryVersionRefreshTimer.Dispose();
                    }

                    if (DisplayUpdateInstalledTimer != null)
                    {
                        DisplayUpdateInstalledTimer.Stop();
                        DisplayUpdateInstalledTimer.Elapsed -= DisplayUpdateInstalledTimer_Elapsed;
                        DisplayUpdateInstalledTimer.Dispose();
                    }

                    DisposeNetSparkle();

                    // Removed last, so that log events raised while the updater shuts down are
                    // still recorded.
                    NetSparkleLogging.LogEvent -= NetSparkleLogging_LogEvent;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
