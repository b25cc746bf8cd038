using System;
using System.Threading.Tasks;
using LaunchDarkly.Sdk.Client;
using Mitero.Services;
using Mitero.Settings;
using ShareFile.Api.Client.Models;
using LdUser = LaunchDarkly.Sdk.User;

namespace Mitero.FeatureFlag
{
    /// <summary>
    /// Identifies the signed-in user (or, signed out, this device anonymously) to the flag
    /// service and drops the flag answers cached for the previous user.
    /// </summary>
    public class LaunchDarklyContextUpdater : ILaunchDarklyContextUpdater
    {
        private const string LogPrefix = "[LaunchDarklyContextUpdater]";

        private readonly LdClient ldClient;
        private readonly IFeatureFlagCachingProvider cachingProvider;
        private readonly ILaunchDarklySettingsProvider launchDarklySettings;
        private readonly IDeviceIdProvider deviceIdProvider;
        private readonly ILoggingService loggingService;

        public LaunchDarklyContextUpdater(LdClient ldClient, IFeatureFlagCachingProvider cachingProvider,
            ILaunchDarklySettingsProvider launchDarklySettings, IDeviceIdProvider deviceIdProvider, ILoggingService loggingService)
        {
            this.ldClient = ldClient;
            this.cachingProvider = cachingProvider;
            this.launchDarklySettings = launchDarklySettings;
            this.deviceIdProvider = deviceIdProvider;
            this.loggingService = loggingService;
        }

        public Task UpdateContextAsync(User user, TimeSpan? timeout = null)
        {
            return Task.Run(() => UpdateContext(user, timeout));
        }

        /// <summary>
        /// A failure is logged and leaves the previous context in place.
        /// </summary>
        public void UpdateContext(User user, TimeSpan? timeout = null)
        {
            try
            {
                var ldUser = user == null ? AnonymousUser(deviceIdProvider.DeviceId) : SignedInUser(user);
                var identified = ldClient.Identify(ldUser, timeout ?? launchDarklySettings.Timeout);
                cachingProvider.ClearCache();
                loggingService.Info($"{LogPrefix} Flag context set to {(user == null ? "anonymous device" : "signed-in user")}, answered in time: {identified}");
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to update the flag context");
            }
        }

        /// <summary>
        /// The device stands for a signed-out user, so flags stay stable across sign-ins on it.
        /// </summary>
        internal static LdUser AnonymousUser(string deviceId) =>
            LdUser.Builder(deviceId ?? "anonymous").Anonymous(true).Build();

        private static LdUser SignedInUser(User user) =>
            LdUser.Builder(user.Id ?? user.Email)
                .Email(user.Email).AsPrivateAttribute()
                .Anonymous(false)
                .Build();
    }
}
