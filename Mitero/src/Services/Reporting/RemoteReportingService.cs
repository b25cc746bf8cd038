using System;
using System.Collections.Generic;
using Mitero.Services.Connection;
using Sentry;

namespace Mitero.Services.Reporting
{
    /// <summary>
    /// Sends exceptions to Sentry through the hub. While the connection is down, events are kept in
    /// the offline store and sent, oldest first, before the next event or as soon as the connection
    /// is back. When the hub is disabled (no DSN configured) nothing is sent or stored.
    /// </summary>
    public class RemoteReportingService : IRemoteReportingService
    {
        private const string LogPrefix = "[RemoteReportingService]";
        private static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(2);

        private readonly IHub hub;
        private readonly IOfflineErrorLogStore<SentryEvent> offlineStore;
        private readonly IConnectionService connectionService;
        private readonly ILoggingService loggingService;
        private bool disposed;

        public RemoteReportingService(IHub hub, IOfflineErrorLogStore<SentryEvent> offlineStore,
            IConnectionService connectionService, ILoggingService loggingService)
        {
            this.hub = hub;
            this.offlineStore = offlineStore;
            this.connectionService = connectionService;
            this.loggingService = loggingService;

            this.connectionService.ConnectionChanged += ConnectionChanged;
        }

        public void SetMetadata(KeyValuePair<string, string> metadata)
        {
            SetMetadata(metadata.Key, metadata.Value);
        }

        /// <summary>
        /// Kept as a tag on the hub's scope; a null value removes the tag.
        /// </summary>
        public void SetMetadata(string key, string value)
        {
            hub.ConfigureScope(scope =>
            {
                if (value == null)
                {
                    scope.UnsetTag(key);
                }
                else
                {
                    scope.SetTag(key, value);
                }
            });
        }

        public void Send(Exception exception, bool isFatal, Dictionary<string, string> extraLogData = null)
        {
            if (disposed || !hub.IsEnabled)
            {
                loggingService.Debug($"{LogPrefix} Remote reporting is off, not sending {exception?.GetType().Name}");
                return;
            }

            try
            {
                var sentryEvent = new SentryEvent(exception) { Level = isFatal ? SentryLevel.Fatal : SentryLevel.Error };
                if (extraLogData != null)
                {
                    foreach (var pair in extraLogData)
                    {
                        sentryEvent.SetExtra(pair.Key, pair.Value);
                    }
                }

                if (connectionService.IsConnected())
                {
                    SendOfflineMessages();
                    hub.CaptureEvent(sentryEvent);
                    return;
                }

                // A stored event keeps only what it writes to JSON, not the exception object, so the
                // exception's text goes with it.
                if (exception != null)
                {
                    sentryEvent.Message = new SentryMessage { Formatted = $"{exception.GetType().FullName}: {exception.Message}" };
                    sentryEvent.SetExtra("exception", exception.ToString());
                }
                offlineStore.Queue(sentryEvent);
                loggingService.Info($"{LogPrefix} Offline, report stored until the connection is back");
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Could not report an exception");
            }
        }

        private void ConnectionChanged(object sender, ConnectionChangedEventArgs e)
        {
            if (!e.IsConnected || disposed || !hub.IsEnabled)
            {
                return;
            }

            try
            {
                SendOfflineMessages();
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Could not send the stored reports");
            }
        }

        private void SendOfflineMessages()
        {
            int count = 0;
            foreach (var storedEvent in offlineStore.GetOfflineMessages())
            {
                hub.CaptureEvent(storedEvent);
                count++;
            }

            if (count > 0)
            {
                loggingService.Info($"{LogPrefix} Sent {count} stored report(s)");
            }
        }

        /// <summary>
        /// Stops listening for the connection and gives queued events a short time to go out.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;
            connectionService.ConnectionChanged -= ConnectionChanged;
            try
            {
                if (hub.IsEnabled)
                {
                    hub.FlushAsync(FlushTimeout).Wait(FlushTimeout);
                }
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Could not flush the reports");
            }
        }
    }
}
