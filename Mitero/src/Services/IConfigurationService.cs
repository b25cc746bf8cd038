using System.Configuration;

namespace Mitero.Services
{
    /// <summary>
    /// Gives access to settings in the assembly's configuration file.
    /// </summary>
    public interface IConfigurationService
    {
        /// <summary>
        /// Returns the parsed configuration section.
        /// </summary>
        /// <typeparam name="T">Section type</typeparam>
        /// <param name="section">Section</param>
        /// <returns>Parsed configuration section</returns>
        T GetAssemblyConfigSection<T>(string section) where T : class;

        /// <summary>
        /// The appSettings section of that same assembly configuration.
        /// </summary>
        AppSettingsSection AppSettings { get; }
    }
}
