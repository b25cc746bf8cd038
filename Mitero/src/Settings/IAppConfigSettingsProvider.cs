/*
 * Declares typed reads of app-config settings: a key check, a read with a fallback, and a Try
 * form.
 */
namespace Mitero.Settings
{
    public interface IAppConfigSettingsProvider
    {
        bool ContainsKey<T>(string key);
        T GetValueOrDefault<T>(string key, T defaultValue);
        bool TryGetValue<T>(string key, out T value);
    }
}
