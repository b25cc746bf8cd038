/*
 * Drives the add-in's lifetime. Startup logs the environment, starts with every ribbon control
 * disabled, and then either begins an automatic login or leaves only the options button usable.
 * Enable and Disable switch the ribbon, the upload and update loops and the open dialogs, raising
 * AddinEnabled or AddinDisabled last. Shutdown runs once and stops the remaining services. Most
 * dependencies come in through the constructor, while the upload, update, login and other services
 * are resolved from the service locator when needed.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using ShareFile.Api.Client.Logging;
using Mitero.Enums;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Messages;
using Mitero.Services.Reporting;
using Mitero.Settings.Legacy;
using Mitero.Wpf.Messages;
using System;
using System.Threading.Tasks;

namespace Mitero.Services
{
    public class LifecycleService : ILifecycleService
    {
        private const string LogPrefix = "[LifecycleService]";
        /// <summary>
        /// Once the login dialog has been canceled this many times, startup skips the automatic
        /// login. For example, a count of 2 enables only the options button, while a count of 1
        /// schedules a login.
        /// </summary>
        private const int PreventLoginThreshold = 2;

        public event EventHandler AddinEnabled;
        public event EventHandler AddinDisabled;
        public event EventHandler ShutdownInitiated;

        public IRibbonService RibbonService { get; }
        public IRegistryService RegistryService { get; }
        public IVersionService VersionService { get; }
        public ILoggingService LoggingService { get; }
        public IMailService MailService { get; }
        public bool AddinIsEnabled { get; private set; }

        private bool shuttingDown;

        public LifecycleService(
            IRibbonService ribbonService,
            IRegistryService registryService,
            IVersionService versionService,
            ILoggingService loggingService,
            IMailService mailService)
        {
            RibbonService = ribbonService;
            RegistryService = registryService;
            VersionService = versionService;
            LoggingService = loggingService;
            MailService = mailService;
        }

        public async Task Startup()
        {
            LoggingService.Info($"[Startup] Windows version {VersionService.WindowsOsVersion}");
            LoggingService.Info($"[Startup] .NET Framework CLR version {Environment.Version}");
            LoggingService.Info($"[Startup] .NET Framework {VersionService.DotNetVersion}");
            LoggingService.Info($"[Startup] Outlook version {VersionService.OutlookVersionString}");
            LoggingService.Info($"[Startup] Plugin version {Globals.Version}");
            LoggingService.Info($"[Startup] Current UI culture {System.Threading.Thread.CurrentThread.CurrentUICulture.Name}");
            LoggingService.Info($"[Startup] Install Context {RegistryService.InstallContext}");

            // The environment dump is written only at trace or debug level.
            LogOutlookEnvironmentIfNecessary();

            RegistryService.AddToDoNotDisableList();

            if (ServiceLocator.Current.GetInstance<ISettingsProvider>().FirstTimeStartDetected)
            {
                LoggingService.Info($"[Startup] First startup detected.");
            }

            // Controls start disabled and AddinDisabled is raised, so the add-in stays off until
            // Enable runs.
            await RibbonService.DisableAllControls();
            AddinDisabled?.Invoke(this, EventArgs.Empty);

            LoggingService.MigrateLogFile();

            if (RegistryService.WebPopDialogCanceledCount >= PreventLoginThreshold)
            {
                RibbonService.EnableOptionsButton();
            }
            else
            {
                // Runs in the background after a five-second delay and is not awaited, so Startup
                // returns before the login happens.
                Task.Run(async () =>
                {
                    await Task.Delay(5000);
                    await ServiceLocator.Current.GetInstance<ILoginService>().LogIn();
                }).Forget();
            }
        }

        private void LogOutlookEnvironmentIfNecessary()
        {
            // HasFlag treats the level as a flag set, so either bit is enough; the environment
            // info is only gathered when it will be logged.
            if (LoggingService.LogLevel.HasFlag(LogLevel.TraceLevel) ||
                LoggingService.LogLevel.HasFlag(LogLevel.DebugLevel))
            {
                LoggingService.Debug($"[Startup] Outlook environment:");
                LoggingService.Debug(MailService.GetEnvironmentInfo());
            }
        }

        public void Shutdown()
        {
            // The flag makes repeated shutdown calls return at once.
            if (shuttingDown)
            {
                return;
            }

            shuttingDown = true;

            // ShutdownInitiated is raised first. If any step throws, the error is logged and the
            // later steps are skipped.
            try
            {
                ShutdownInitiated?.Invoke(this, EventArgs.Empty);

                RibbonService.DisableAllControls();
                ServiceLocator.Current.GetInstance<IUploadService>().StopLoop();
                ServiceLocator.Current.GetInstance<IUpdateService>().StopUpdateLoop();

                ServiceLocator.Current.GetInstance<IExplorerService>().Stop();
                ServiceLocator.Current.GetInstance<IInspectorService>().Stop();

                ServiceLocator.Current.GetInstance<IRemoteReportingService>().Dispose();
                WorkspaceHelper.DeleteLegacyAppdataFolders();
            }
            catch (Exception ex)
            {
                LoggingService.Error(ex, $"[Shutdown] Error encountered during Outlook shutdown.");
            }
        }

        public void Enable()
        {
            LoggingService.Info($"{LogPrefix} Enabling Add-in");
            // The flag is set before the ribbon and loops start, and AddinEnabled is raised only
            // after the send-to entry is installed.
            AddinIsEnabled = true;
            RibbonService.EnableAllControls();
            ServiceLocator.Current.GetInstance<IUploadService>().StartLoop();
            ServiceLocator.Current.GetInstance<IUpdateService>().StartUpdateLoop();
            ShellSendToHelper.InstallSendTo();
            AddinEnabled?.Invoke(this, EventArgs.Empty);
        }

        public void Disable()
        {
            LoggingService.Info($"{LogPrefix} Disabling Add-in");
            AddinIsEnabled = false;
            RibbonService.DisableAllControls();
            // Dialogs are closed before the loops stop and before AddinDisabled is raised.
            CloseOpenWindows();
            ServiceLocator.Current.GetInstance<IUploadService>().StopLoop();
            ServiceLocator.Current.GetInstance<IUpdateService>().StopUpdateLoop();
            AddinDisabled?.Invoke(this, EventArgs.Empty);
        }

        private void CloseOpenWindows()
        {
            // Only recipients registered for these message types on the default messenger react.
            Messenger.Current.Send(new CloseOptionsDialogMessage());
            Messenger.Current.Send(new CloseWorkflowApprovalDialogMessage());
            Messenger.Current.Send(new CustomShareOptionsDialogCloseMessage());
        }
    }
}
