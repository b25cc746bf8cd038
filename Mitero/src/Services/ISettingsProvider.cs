using System.Collections.Generic;
using Mitero.Settings;

namespace Mitero.Services
{
    /// <summary>
    /// Key-value settings store plus typed sub-providers. StashSettings and UnstashSettings let the
    /// settings of each user be kept apart.
    /// </summary>
    public interface ISettingsProvider
    {
        object this[string key] { get; set; }
        IEnumerable<string> Keys { get; }

        IAuthSettingsProvider AuthSettings { get; }
        IOutlookAccountSettings OutlookSettings { get; }
        IPluginSettings PluginSettings { get; }
        IShareFileSettings ShareFileSettings { get; }

        /// <summary>
        /// Special settings that must be deleted and reinitialized. 
        /// They are established and maintainted seperately. 
        /// And not manageable by <c>GetValue</c>
        /// </summary>
        ISentrySettingsProvider SentrySettings { get; }

        /// <summary>
        /// Flag for when the first run on the device starts, regardless of account switch
        /// </summary>
        bool FirstTimeStartDetected { get; }

        /// <summary>
        /// Returns false and default(T) when the key is missing or cannot be read as T.
        /// </summary>
        bool TryGetValue<T>(string key, out T value);
        void Add<T>(string key, T value);
        bool Remove(string key);
        void Save();
        void ResetSettings();
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));
        string GetEncryptedString(string key);

        void InitializeProviders();
        
        /// <summary>
        /// Saves the <see cref="AuthSettingsProvider"/>, <see cref="OutlookAccountSettingsProvider"/>,
        /// and <see cref="ShareFileSettingsProvider"/> to settings providers stashed at first log in.
        /// </summary>
        void StashSettings();

        /// <summary>
        /// Loads the stashed settings for the <see cref="AuthSettingsProvider"/>, <see cref="OutlookAccountSettingsProvider"/>,
        /// and <see cref="ShareFileSettingsProvider"/> if they exist.
        /// </summary>
        /// <param name="userId">The current logged in user id.</param>
        void UnstashSettings(string userId);
    }
}
