/*
 * Reads the analytics group policy value from the local machine hive, trying the current policy
 * key first and the legacy key second, and caches the result the first time AllowAnalytics is
 * read.
 */
using Microsoft.Win32;
using System;

namespace Mitero.Services
{
    public class GpoService : IGpoService
    {
        private const string LegacyCfoGpoPath = "Software\\Policies\\Obrotro\\Obrotro Files for Outlook";
        private const string GpoPath = "Software\\Policies\\ShareFile\\ShareFile for Outlook";
        private const string AnalyticsKey = "EnableAnalytics";

        private readonly ILoggingService loggingService;

        private const string LogPrefix = "[GpoService]";

        private readonly Lazy<bool?> allowAnalytics;
        public bool? AllowAnalytics => allowAnalytics.Value;

        public GpoService(ILoggingService loggingService)
        {
            this.loggingService = loggingService;

            // Lazy, so the registry is read at most once, on first use of AllowAnalytics.
            allowAnalytics = new Lazy<bool?>(GetAnalyticsGpo);
        }

        private T GetRegistryValue<T>(RegistryKey baseKey, string valueName)
        {
            // Returns default(T) when the subkey or value is missing, holds another type, or
            // opening it throws; the exception is logged, not rethrown.
            T GetRegistryKeyValue(string subKeyName)
            {
                try
                {
                    using (var subKey = baseKey.OpenSubKey(subKeyName))
                    {
                        if (subKey?.GetValue(valueName) is T value)
                        {
                            return value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, $"{LogPrefix} Caught exception trying to get {valueName} from {subKeyName}");
                }

                return default(T);
            }

            var value = GetRegistryKeyValue(GpoPath);

            // For int? the default is null, so a missing value under the current key falls back to
            // the legacy key, while a stored 0 is kept.
            if (value is null || value.Equals(default(T)))
            {
                value = GetRegistryKeyValue(LegacyCfoGpoPath);
            }

            return value;
        }

        private bool? GetAnalyticsGpo()
        {
            var result = GetRegistryValue<int?>(Registry.LocalMachine, AnalyticsKey);
            if (result.HasValue)
            {
                loggingService.Info($"{LogPrefix} Analytics is {(result.Value == 1 ? "enabled" : "disabled")}");
                // A stored 1 yields true and any other number false; no value under either key
                // yields null.
                return result == 1;
            }

            return null;
        }
    }
}
