/*
 * Tracks whether the ShareFile service can be reached and raises ConnectionChanged when that
 * changes. A check runs at construction, on every network address change and from a one-shot timer
 * that restarts after each check. Each check needs local network availability and then a status
 * request to the control plane whose body must read "ShareFile". The result goes through the
 * ConnectionAvailable setter under a lock, and a counter shared by the check and the setter
 * throttles failure logging.
 */
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Timers;
using Mitero.Auth;
using Mitero.Settings;

namespace Mitero.Services.Connection
{
    public class ConnectionService : IConnectionService
    {
        private const string LogPrefix = "[ConnectionService]";
        private const int EvaluateConnectionIntervalMs = 30000;
        /// <summary>
        /// Failures are logged on attempts 0, 20, 40 and so on, counted since the last state
        /// change.
        /// </summary>
        private const int LogFailureOnCount = 20;
        
        public event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        
        public ILoggingService LoggingService { get; }

        private int reconnectTryCount;
        private readonly Timer ConnectionTimer;

        public ConnectionService(ILoggingService loggingService)
        {
            LoggingService = loggingService;

            NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            // AutoReset is false so the timer only restarts after the check in the elapsed handler
            // finishes, and timer checks never overlap.
            ConnectionTimer = new Timer
            {
                AutoReset = false,
                Interval = EvaluateConnectionIntervalMs
            };
            // Periodically evaluate the connection state.
            ConnectionTimer.Elapsed += ConnectionTimer_Elapsed;
            ConnectionTimer.Start();
            // Runs a first check at once so IsConnected reflects a real result before the first
            // timer tick.
            EvaluateConnectionState();
        }

        private void ConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            EvaluateConnectionState();
            ConnectionTimer.Start();
        }

        /// <summary>
        /// Static, so checks from the timer, network events and outside callers are serialized
        /// across every instance.
        /// </summary>
        private static readonly object ConnectionLock = new object();

        /// <summary>
        /// Null until the first check, so the first result always differs from it and is logged and
        /// raised, even when false.
        /// </summary>
        private bool? connectionAvailable;

        private bool ConnectionAvailable
        {
            get => connectionAvailable ?? false;

            set
            {
                if (connectionAvailable == value)
                {
                    return;
                }
                LoggingService.Info($"{LogPrefix} {connectionAvailable} -> {value}");
                connectionAvailable = value;
                // After a change, the next failure is logged at once.
                reconnectTryCount = 0;  // reset the count to prevent excessive logging
                ConnectionChanged?.Invoke(this, new ConnectionChangedEventArgs
                {
                    IsConnected = value
                });
            }
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            LoggingService.Info("[ConnectionService] Network status changed.");
            EvaluateConnectionState();
        }
        
        public void EvaluateConnectionState()
        {
            lock (ConnectionLock)
            {
                // The counter increments on every check: 0 logs, 1 to 19 stay quiet, 20 logs
                // again.
                var logError = (reconnectTryCount++ % LogFailureOnCount) == 0;
                // Short-circuits, so no HTTP request is made without a local network.
                ConnectionAvailable = IsNetworkAvailable() && CanConnectToShareFile(logError);
            }
        }

        public bool IsConnected()
        {
            return ConnectionAvailable;
        }

        private static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        private bool CanConnectToShareFile(bool logError = true)
        {
            var settings = ServiceLocator.Current.GetInstance<ISettingsProvider>().AuthSettings;
            // Prefers the signed-in token's control plane, then a preconfigured one, then the
            // default.
            var controlPlane = settings.Token?.ApiControlPlane 
                               ?? settings.PreconfiguredApiControlPlane
                               ?? ShareFileControlPlanes.Values.Default.ApiCP;

            var requestUrl = $"https://secure.{controlPlane}/server/status";
            
            try
            {
                var httpWebRequestService =
                    ServiceLocator.Current.GetInstance<IHttpWebRequestService>();
                var request = httpWebRequestService.CreateWebRequest(requestUrl);
                if (request == null)
                {
                    LoggingService.Error("[ConnectionService] Unable to create http request for Sharefile connection test URL");
                    return false;
                }               
                // Blocking on Result wraps failures in an AggregateException, which the catch
                // block flattens.
                using (var response = request.GetResponseAsync().Result)
                using (var stream = new StreamReader(response.GetResponseStream()))
                {
                    var message = stream.ReadToEnd();
                    // Any other body counts as not connected.
                    return "ShareFile".Equals(message, StringComparison.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    // ReSharper disable once SuspiciousTypeConversion.Global
                    var flattenedException =  ((ex as AggregateException)?.Flatten().InnerException) ?? ex;
                    LoggingService.Error(flattenedException, "[ConnectionService] Failed to connect to ShareFile.");
                }
                // Do not log errors asynchronously, since this runs on a timer every 30 seconds.
                return false;
            }
        }
    }
}
