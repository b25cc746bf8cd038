/*
 * Reads typed values from the appSettings section that the configuration service exposes.
 * ContainsKey and GetValueOrDefault both go through TryGetValue, which fetches the raw text and
 * converts it with the TypeDescriptor converter for T. A failed conversion is logged as a warning
 * and then handled like a missing key, so callers never see a conversion exception.
 */
using System;
using System.ComponentModel;
using Mitero.Services;

namespace Mitero.Settings
{
    /// <summary>
    /// Reads the appSettings of the add-in's own .config file. A value counts as present only when
    /// its text converts to the requested type (invariant culture).
    /// </summary>
    public class AppConfigSettingsProvider : IAppConfigSettingsProvider
    {
        private const string LogPrefix = "[AppConfigSettingsProvider]";

        private readonly IConfigurationService configurationService;
        private readonly ILoggingService loggingService;

        public AppConfigSettingsProvider(IConfigurationService configurationService, ILoggingService loggingService)
        {
            this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
            this.loggingService = loggingService ?? throw new ArgumentNullException(nameof(loggingService));
        }

        public bool ContainsKey<T>(string key)
        {
            return TryGetValue(key, out T _);
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            return TryGetValue(key, out T value) ? value : defaultValue;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            value = default(T);
            // A missing appSettings section or a missing key gives null through the
            // null-conditional chain, and the method returns false without logging.
            var text = configurationService.AppSettings?.Settings[key]?.Value;
            if (text == null)
            {
                return false;
            }

            try
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                // For example, "30" with T = int gives 30, while "abc" throws and ends in the
                // catch below. With T = string the text comes back unchanged, so any present key
                // counts.
                value = (T)converter.ConvertFromInvariantString(text);
                return true;
            }
            catch (Exception ex)
            {
                loggingService.Warn(ex, $"{LogPrefix} The value of {key} is not a {typeof(T).Name}.");
                return false;
            }
        }
    }
}
