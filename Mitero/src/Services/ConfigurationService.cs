/*
 * Gives access to configuration sections and app settings from the config file of the assembly at
 * Globals.AssemblyLocalFilePath, which is opened once at construction.
 */
using System;
using System.Configuration;

namespace Mitero.Services
{
    public class ConfigurationService : IConfigurationService
    {
        const string LogPrefix = "[ConfigurationService]";
        readonly ILoggingService loggingService;
        readonly System.Configuration.Configuration config;

        public ConfigurationService(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
            this.config = ConfigurationManager.OpenExeConfiguration(Globals.AssemblyLocalFilePath);
        }

        public T GetAssemblyConfigSection<T>(string section) where T : class
        {
            // Returns null when the section is missing, is not a T, or fails to load; load
            // failures are logged with the section name and file path.
            try { return config?.GetSection(section) as T; }
            catch (Exception ex) { loggingService.Error(ex, LogPrefix + " Error fetching configuration " + section + " from file at " + Globals.AssemblyLocalFilePath); }
            return null;
        }

        public AppSettingsSection AppSettings => config?.AppSettings;
    }
}
