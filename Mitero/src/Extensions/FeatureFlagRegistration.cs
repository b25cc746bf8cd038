using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Ioc;
using LaunchDarkly.Sdk.Client;
using Mitero.Configuration;
using Mitero.FeatureFlag;
using Mitero.FeatureFlag.Parameters;
using Mitero.Services;
using Mitero.Services.Reporting;
using Mitero.Settings;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using Obrotro.ContentCollaboration.Libraries.FluentFlags.LaunchDarkly.Client;
using OnOffFlag = Obrotro.ContentCollaboration.Libraries.FluentFlags.FeatureFlag;

namespace Mitero.Extensions
{
    public static class FeatureFlagRegistration
    {
        private const string LogPrefix = "[FeatureFlagRegistration]";

        /// <summary>
        /// Used while no sampling percentage is configured: every event is sent.
        /// </summary>
        private const int DefaultPendoSamplingPercentage = 100;

        /// <summary>
        /// Registers the flag service client, the local and flag-service providers (under
        /// <see cref="ServiceKeys"/>), the context updater, and the flag registry the services read
        /// (<see cref="IReadOnlyFlagRegistry{TKey}"/>) with the flags under <see cref="FlagKeys"/>.
        /// Each flag is answered by the local feature settings when they define its feature, else
        /// by the flag service. A second call changes nothing.
        /// </summary>
        public static void RegisterFeatureFlags(this SimpleIoc ioc, ILoggingService loggingService)
        {
            if (ioc.IsRegistered<IReadOnlyFlagRegistry<string>>())
            {
                return;
            }

            loggingService.Info($"{LogPrefix} Registering feature flags");

            ioc.TryRegister<ILaunchDarklySettingsProvider, LaunchDarklySettingsProvider>();
            ioc.TryRegister(() =>
            {
                var settings = ioc.GetInstance<ILaunchDarklySettingsProvider>();
                var deviceId = ioc.GetInstance<IDeviceIdProvider>().DeviceId;
                return LdClient.Init(settings.MobileSdkKey, LaunchDarklyContextUpdater.AnonymousUser(deviceId), settings.Timeout);
            });
            ioc.TryRegister<IFeatureFlagCachingProvider>(() =>
                new CachingConfigurationProvider(new LaunchDarklyProvider(ioc.GetInstance<LdClient>())));
            ioc.TryRegister<ILaunchDarklyContextUpdater, LaunchDarklyContextUpdater>();
            RegisterProvider(ioc, ServiceKeys.LaunchDarklyProviderKey, () => (FeatureConfigurationProvider)ioc.GetInstance<IFeatureFlagCachingProvider>());
            RegisterProvider(ioc, ServiceKeys.LocalConfigProviderKey, () => new LocalConfigProvider(ioc.GetInstance<IFeatureSettings>()));

            var localProvider = ioc.GetInstance<FeatureConfigurationProvider>(ServiceKeys.LocalConfigProviderKey);
            var localConfig = (ILocalConfig)localProvider;
            FeatureConfigurationProvider ProviderFor(string featureName, Func<ILocalConfig, string, bool> isDefined)
            {
                var local = isDefined(localConfig, featureName);
                loggingService.Info($"{LogPrefix} {featureName} answered by {(local ? ServiceKeys.LocalConfigProviderKey : ServiceKeys.LaunchDarklyProviderKey)}");
                return local ? localProvider : ioc.GetInstance<FeatureConfigurationProvider>(ServiceKeys.LaunchDarklyProviderKey);
            }

            var registry = new FlagRegistry();

            // Remote error reporting is set up only while the reporting feature is on.
            registry.TryAdd(FlagKeys.ReportingRegistration,
                OnOffFlag.Switch(FeatureNames.SentryReporting)
                    .WithProvider(ProviderFor(FeatureNames.SentryReporting, (c, n) => c.IsFlagDefined(n)))
                    .WithDefaultState(true)
                    .Off(() => ioc.TryRegister<IRemoteReportingService>(() => new DisabledRemoteReportingService()))
                    .On(() =>
                    {
                        ioc.TryRegister<IRemoteReportingServiceFactory, RemoteReportingServiceFactory>();
                        ioc.TryRegister<IRemoteReportingService>(() => ioc.GetInstance<IRemoteReportingServiceFactory>().GetInstance());
                    }));

            registry.TryAdd(FlagKeys.PendoSamplingPercentage,
                OnOffFlag.Numeric(FeatureNames.PendoSamplingPercentage)
                    .WithProvider(ProviderFor(FeatureNames.PendoSamplingPercentage, (c, n) => c.IsNumericDefined(n)))
                    .WithDefaultState(DefaultPendoSamplingPercentage));

            // The link file added to a sent mail: an html page by default, plain text when the
            // feature is on. The result says whether the flag ran an attach action.
            registry.TryAdd(FlagKeys.CreateDummyAttachmentFile,
                FeatureFlag<DummyAttachmentFlagParams, bool>.Switch(FeatureNames.UseTextDummyAttachment)
                    .WithProvider(ProviderFor(FeatureNames.UseTextDummyAttachment, (c, n) => c.IsFlagDefined(n)))
                    .Off(p =>
                    {
                        p.AttachmentService.AttachDummyHtmlFile(p.MailItem);
                        return true;
                    })
                    .On(p =>
                    {
                        p.AttachmentService.AttachDummyTextFile(p.MailItem);
                        return true;
                    }));

            ioc.Register<IReadOnlyFlagRegistry<string>>(() => registry);
        }

        private static void RegisterProvider(SimpleIoc ioc, string key, Func<FeatureConfigurationProvider> factory)
        {
            if (!ioc.IsRegistered<FeatureConfigurationProvider>(key))
            {
                ioc.Register(factory, key);
            }
        }

        /// <summary>
        /// Reporting while remote reporting is off: nothing is sent.
        /// </summary>
        private sealed class DisabledRemoteReportingService : IRemoteReportingService
        {
            public void SetMetadata(KeyValuePair<string, string> metadata) { }

            public void SetMetadata(string key, string value) { }

            public void Send(Exception exception, bool isFatal, Dictionary<string, string> extraLogData = null) { }

            public void Dispose() { }
        }
    }
}
