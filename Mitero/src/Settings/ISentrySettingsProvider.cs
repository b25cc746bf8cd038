namespace Mitero.Settings
{
    /// <summary>
    /// Sentry settings are kept apart from the other providers.
    /// </summary>
    public interface ISentrySettingsProvider
    {
        string Environment { get; }

        /// <summary>
        /// Obfuscated Sentry DSN secret
        /// </summary>
        string SentryDataSourceName { get; }

        /// <summary>
        /// UUID used to identify user in sentry
        /// </summary>
        string SentryUserId { get; }

        /// <summary>
        /// Persists these values.
        /// </summary>
        void Save();

    }
}
