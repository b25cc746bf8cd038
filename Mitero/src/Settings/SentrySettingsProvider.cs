using System;
using Mitero.Services;

namespace Mitero.Settings
{
    /// <summary>
    /// Sentry values: the environment and DSN come from the add-in's app.config (keys SentryEnvironment
    /// and SentryDsn; no DSN means no reporting), the user id is created when missing and kept in the
    /// settings store (saved with it) until the account's settings are reset.
    /// </summary>
    public class SentrySettingsProvider : ISentrySettingsProvider
    {
        public const string EnvironmentKey = "SentryEnvironment";
        public const string DataSourceNameKey = "SentryDsn";

        private readonly ISettingsProvider settingsProvider;

        public SentrySettingsProvider(ISettingsProvider settingsProvider, IAppConfigSettingsProvider appConfigSettingsProvider)
        {
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            if (appConfigSettingsProvider == null)
            {
                throw new ArgumentNullException(nameof(appConfigSettingsProvider));
            }

            Environment = appConfigSettingsProvider.GetValueOrDefault(EnvironmentKey, "production");
            SentryDataSourceName = appConfigSettingsProvider.GetValueOrDefault<string>(DataSourceNameKey, null);

            SentryUserId = settingsProvider.GetValueOrDefault<string>(SettingsProviderKeys.SentrySettingsProvider.SentryUserId);
            if (string.IsNullOrWhiteSpace(SentryUserId))
            {
                SentryUserId = Guid.NewGuid().ToString();
                settingsProvider[SettingsProviderKeys.SentrySettingsProvider.SentryUserId] = SentryUserId;
            }
        }

        public string Environment { get; }

        public string SentryDataSourceName { get; }

        public string SentryUserId { get; }

        public void Save()
        {
            settingsProvider[SettingsProviderKeys.SentrySettingsProvider.SentryUserId] = SentryUserId;
            settingsProvider.Save();
        }
    }
}
