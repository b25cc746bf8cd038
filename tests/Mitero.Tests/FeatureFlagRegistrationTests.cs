/*
 * Checks where the feature flags take their answers from. A value set in the local settings wins
 * over the flag service; the service's value counts only where the local value is null; and a
 * built-in default holds when neither has one. Register builds a SimpleIoc with one LocalSettings
 * object behind three settings interfaces plus logging, then calls RegisterFeatureFlags. It
 * returns the container, the LdClient that registration provides, and an attachment recorder.
 * Tests set service values with SetValue on that client and read flags through the registry. The
 * last test shows that answers are cached until the user context changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using LaunchDarkly.Sdk.Client;
using Microsoft.Office.Interop.Outlook;
using Mitero;
using Mitero.Extensions;
using Mitero.FeatureFlag;
using Mitero.FeatureFlag.Parameters;
using Mitero.Services;
using Mitero.Services.Reporting;
using Mitero.Settings;
using Mitero.ShareInfo;
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using Xunit;
using User = ShareFile.Api.Client.Models.User;

namespace Mitero.Tests
{
    public class FeatureFlagRegistrationTests
    {
        [Fact]
        public void LocalSettingsAnswerTheFlagsTheyDefine()
        {
            // The local Pendo percentage 25 is set against a service value of 5, and the flag is
            // expected to answer 25.
            var (ioc, ldClient, attachments) = Register(new LocalSettings { SentryReporting = false, TextDummyAttachment = true, PendoPercentage = 25 });
            ldClient.SetValue(FeatureNames.PendoSamplingPercentage, 5);
            var flags = ioc.GetInstance<IReadOnlyFlagRegistry<string>>();

            // Running this flag does the reporting registration; with Sentry reporting set to
            // false, the reporting service itself is expected to be registered and not its
            // factory.
            flags.Get<Obrotro.ContentCollaboration.Libraries.FluentFlags.FeatureFlag>(FlagKeys.ReportingRegistration).Execute();
            Assert.Equal(25, flags.Get<FeatureFlag<int>>(FlagKeys.PendoSamplingPercentage).Execute());
            // The mail item is null; the recorder ignores it and only notes which file type was
            // chosen.
            Assert.True(flags.Get<FeatureFlag<DummyAttachmentFlagParams, bool>>(FlagKeys.CreateDummyAttachmentFile).Execute(new DummyAttachmentFlagParams(attachments, null)));

            Assert.True(ioc.IsRegistered<IRemoteReportingService>());
            Assert.False(ioc.IsRegistered<IRemoteReportingServiceFactory>());
            Assert.Equal("text", attachments.Attached);
        }

        [Fact]
        public void TheFlagServiceAnswersWhatLocalSettingsLeaveOpenElseTheDefaultsHold()
        {
            // Every local value is null, so each flag falls to the service value or to its
            // default.
            var (ioc, ldClient, attachments) = Register(new LocalSettings());
            ldClient.SetValue(FeatureNames.PendoSamplingPercentage, 10);
            var flags = ioc.GetInstance<IReadOnlyFlagRegistry<string>>();

            flags.Get<Obrotro.ContentCollaboration.Libraries.FluentFlags.FeatureFlag>(FlagKeys.ReportingRegistration).Execute();
            Assert.Equal(10, flags.Get<FeatureFlag<int>>(FlagKeys.PendoSamplingPercentage).Execute());
            // The return value is not asserted; the file type the flag chose is checked below.
            flags.Get<FeatureFlag<DummyAttachmentFlagParams, bool>>(FlagKeys.CreateDummyAttachmentFile).Execute(new DummyAttachmentFlagParams(attachments, null));

            Assert.True(ioc.IsRegistered<IRemoteReportingServiceFactory>());
            // No service value is set for the attachment flag, so html is the default it falls
            // back to.
            Assert.Equal("html", attachments.Attached);
        }

        [Fact]
        public async Task ANewUserContextReplacesTheCachedFlagAnswers()
        {
            var (ioc, ldClient, _) = Register(new LocalSettings());
            // The flag object is fetched once and reused, so the caching seen below belongs to
            // that one flag.
            var percentage = ioc.GetInstance<IReadOnlyFlagRegistry<string>>().Get<FeatureFlag<int>>(FlagKeys.PendoSamplingPercentage);
            ldClient.SetValue(FeatureNames.PendoSamplingPercentage, 10);
            Assert.Equal(10, percentage.Execute());
            ldClient.SetValue(FeatureNames.PendoSamplingPercentage, 20);
            // Still 10: the first answer is cached, and the new service value is not read.
            Assert.Equal(10, percentage.Execute());

            // A signed-in user drops the cached answers and becomes the context, keyed by the
            // user's Id and not anonymous.
            await ioc.GetInstance<ILaunchDarklyContextUpdater>().UpdateContextAsync(new User { Id = "u1", Email = "u1@localhost" });

            Assert.Equal(20, percentage.Execute());
            Assert.Equal("u1", ldClient.User.Key);
            Assert.False(ldClient.User.Anonymous);

            // With no user, the context becomes anonymous and is keyed by the device ID from
            // IDeviceIdProvider.
            await ioc.GetInstance<ILaunchDarklyContextUpdater>().UpdateContextAsync(null);

            Assert.Equal("device-1", ldClient.User.Key);
            Assert.True(ldClient.User.Anonymous);
        }

        private static (SimpleIoc, LdClient, RecordingAttachmentService) Register(LocalSettings settings)
        {
            var ioc = new SimpleIoc();
            // Each factory returns the same captured object, so all three settings interfaces
            // resolve to one LocalSettings.
            ioc.Register<IFeatureSettings>(() => settings);
            ioc.Register<ILaunchDarklySettingsProvider>(() => settings);
            ioc.Register<IDeviceIdProvider>(() => settings);
            ioc.Register<ILoggingService>(() => new LoggingService("tests.log"));
            ioc.RegisterFeatureFlags(ioc.GetInstance<ILoggingService>());
            // LdClient is not registered in this method, so RegisterFeatureFlags provides it and
            // this is the client the flags ask.
            return (ioc, ioc.GetInstance<LdClient>(), new RecordingAttachmentService());
        }

        private class LocalSettings : IFeatureSettings, ILaunchDarklySettingsProvider, IDeviceIdProvider
        {
            public bool? SentryReporting { get; set; }
            public bool? TextDummyAttachment { get; set; }
            public int? PendoPercentage { get; set; }

            /// <summary>
            /// Always null here, so any WebView2 flag is decided by the service or by its default.
            /// </summary>
            public bool? UseWebView2 => null;
            public bool? IsSentryReportingEnabled => SentryReporting;
            public bool? UseTextDummyAttachment => TextDummyAttachment;
            public int? PendoSamplingPercentage => PendoPercentage;
            public string MobileSdkKey => "mob-test";
            /// <summary>
            /// The SDK key and this one-second timeout are what the flag client is configured from
            /// in these tests.
            /// </summary>
            public TimeSpan Timeout => TimeSpan.FromSeconds(1);
            /// <summary>
            /// "device-1" is the key that the anonymous context is expected to carry.
            /// </summary>
            public string DeviceId { get; set; } = "device-1";
        }

        /// <summary>Records which link file the flag attached.</summary>
        private class RecordingAttachmentService : IAttachmentService
        {
            /// <summary>
            /// Null until a flag calls one of the two attach methods.
            /// </summary>
            public string Attached { get; private set; }

            public void AttachDummyHtmlFile(MailItem mailItem) => Attached = "html";
            public void AttachDummyTextFile(MailItem mailItem) => Attached = "text";

            /// <summary>
            /// Members the flags are not expected to call throw, so an unexpected call fails the
            /// test.
            /// </summary>
            public void ConvertAllAttachments(MailItem mailItem, OutlookWindowType windowType, ShareOptions options = null) => throw new NotSupportedException();
            public SendShareInfo TryConvertAttachments(MailItem mailItem, IEnumerable<string> localFilePaths = null) => throw new NotSupportedException();
            public bool HandleOutlookAttachmentAddedEvent(MailItem mailItem, Attachment attachment, OutlookWindowType windowType) => throw new NotSupportedException();
            public Task ShowShareOptionsDialogAsync(OutlookWindowType windowType) => throw new NotSupportedException();
            public bool OverrideOutlookAttachFiles(OutlookWindowType windowType) => throw new NotSupportedException();
            public Task SelectLocalFilesAsync(OutlookWindowType windowType, bool promptForOptions = false) => throw new NotSupportedException();
            public Task SelectShareFileFilesAsync(OutlookWindowType windowType, bool promptForOptions = false) => throw new NotSupportedException();
            public Task SaveAttachmentsToShareFileAsync(object controlContext) => throw new NotSupportedException();
        }
    }
}
