using System;
using Mitero.Services.Connection;
using Sentry;

namespace Mitero.Services.Reporting
{
    /// <summary>
    /// Starts the Sentry SDK from the Sentry settings on the first request and hands out one
    /// reporting service. Without a DSN (or with one the SDK refuses) the SDK is not started, the
    /// hub stays disabled and the service sends nothing.
    /// </summary>
    public class RemoteReportingServiceFactory : IRemoteReportingServiceFactory
    {
        private const string LogPrefix = "[RemoteReportingServiceFactory]";

        private readonly ISettingsProvider settingsProvider;
        private readonly IHub hub;
        private readonly IOfflineErrorLogStore<SentryEvent> offlineStore;
        private readonly IConnectionService connectionService;
        private readonly ILoggingService loggingService;
        private readonly object gate = new object();

        private IRemoteReportingService instance;
        private IDisposable sdk;

        public RemoteReportingServiceFactory(ISettingsProvider settingsProvider, IHub hub,
            IOfflineErrorLogStore<SentryEvent> offlineStore, IConnectionService connectionService,
            ILoggingService loggingService)
        {
            this.settingsProvider = settingsProvider;
            this.hub = hub;
            this.offlineStore = offlineStore;
            this.connectionService = connectionService;
            this.loggingService = loggingService;
        }

        public IRemoteReportingService GetInstance()
        {
            lock (gate)
            {
                if (instance == null)
                {
                    sdk = StartSdk();
                    instance = new RemoteReportingService(hub, offlineStore, connectionService, loggingService);
                }

                return instance;
            }
        }

        private IDisposable StartSdk()
        {
            var settings = settingsProvider.SentrySettings;
            if (string.IsNullOrWhiteSpace(settings?.SentryDataSourceName))
            {
                loggingService.Info($"{LogPrefix} No Sentry DSN configured, remote reporting stays off");
                return null;
            }

            try
            {
                var options = new SentryOptions
                {
                    Dsn = settings.SentryDataSourceName,
                    Environment = settings.Environment,
                    Release = Globals.Version.ToString(),
                    IsGlobalModeEnabled = true,
                    AutoSessionTracking = false,
                };
                // The add-in runs inside the mail program's process: only what the add-in sends
                // itself is reported, not every unhandled exception of the host.
                options.DisableAppDomainUnhandledExceptionCapture();
                options.DisableUnobservedTaskExceptionCapture();

                var handle = SentrySdk.Init(options);
                hub.ConfigureScope(scope => scope.User = new SentryUser { Id = settings.SentryUserId });
                loggingService.Info($"{LogPrefix} Sentry started for environment {settings.Environment}");
                return handle;
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Could not start Sentry, remote reporting stays off");
                return null;
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                instance?.Dispose();
                instance = null;
                sdk?.Dispose();
                sdk = null;
            }
        }
    }
}
