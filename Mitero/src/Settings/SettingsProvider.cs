using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Mitero.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Mitero.Settings
{
    /// <summary>
    /// The settings store: one JSON file, settings.cfg under <see cref="Globals.AppDataPath"/>, in
    /// which each entry keeps its value and the name of its type so that it reads back as the same
    /// type. Changes stay in memory until <see cref="Save"/>. Token keys are kept DPAPI-encrypted.
    /// </summary>
    public class SettingsProvider : ISettingsProvider
    {
        private const string LogPrefix = "[SettingsProvider]";
        private const string SettingsFileName = "settings.cfg";
        private const string ConvertedFromLegacyKey = "ConvertedFromLegacy";

        /// <summary>
        /// Values under these keys are encrypted as they are assigned; GetEncryptedString reads them.
        /// </summary>
        private static readonly HashSet<string> EncryptedKeys = new HashSet<string>
        {
            SettingsProviderKeys.AuthSettingsProvider.AccessTkn,
            SettingsProviderKeys.AuthSettingsProvider.RefreshTkn,
        };

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new VersionConverter() },
            DateParseHandling = DateParseHandling.None,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        });

        private readonly object sync = new object();
        private readonly Dictionary<string, object> values;
        private readonly ILoggingService loggingService;
        private readonly IAppConfigSettingsProvider appConfigSettingsProvider;

        public SettingsProvider(ILoggingService loggingService, IAppConfigSettingsProvider appConfigSettingsProvider)
        {
            this.loggingService = loggingService ?? throw new ArgumentNullException(nameof(loggingService));
            this.appConfigSettingsProvider = appConfigSettingsProvider ?? throw new ArgumentNullException(nameof(appConfigSettingsProvider));

            FirstTimeStartDetected = !File.Exists(SettingsFilePath);
            values = Read(SettingsFilePath);
            InitializeProviders();
        }

        public IAuthSettingsProvider AuthSettings { get; private set; }
        public IOutlookAccountSettings OutlookSettings { get; private set; }
        public IPluginSettings PluginSettings { get; private set; }
        public IShareFileSettings ShareFileSettings { get; private set; }
        public ISentrySettingsProvider SentrySettings { get; private set; }

        /// <summary>
        /// True when no settings file existed as this provider started; logging out does not change it.
        /// </summary>
        public bool FirstTimeStartDetected { get; }

        private static string SettingsFilePath => Path.Combine(Globals.AppDataPath, SettingsFileName);

        /// <summary>
        /// Reads null for a missing key; assigning null removes the key.
        /// </summary>
        public object this[string key]
        {
            get
            {
                lock (sync)
                {
                    return values.TryGetValue(key, out var value) ? value : null;
                }
            }
            set
            {
                if (value == null)
                {
                    Remove(key);
                    return;
                }

                if (EncryptedKeys.Contains(key) && value is string text)
                {
                    var encrypted = Encrypt(key, text);
                    if (encrypted == null)
                    {
                        return;
                    }

                    value = encrypted;
                }

                lock (sync)
                {
                    values[key] = value;
                }
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                lock (sync)
                {
                    return values.Keys.ToList();
                }
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            lock (sync)
            {
                values.TryGetValue(key, out stored);
            }

            if (stored is T typed)
            {
                value = typed;
                return true;
            }

            // An entry whose type could not be resolved on load is still raw JSON; the caller's type
            // decides how it reads.
            if (stored is JToken token)
            {
                try
                {
                    value = token.ToObject<T>(Serializer);
                    return true;
                }
                catch (Exception ex)
                {
                    loggingService.Debug(ex, $"{LogPrefix} Setting {key} cannot be read as {typeof(T).Name}.");
                }
            }

            value = default(T);
            return false;
        }

        public void Add<T>(string key, T value)
        {
            lock (sync)
            {
                if (values.ContainsKey(key))
                {
                    throw new ArgumentException($"A setting with the key {key} already exists.", nameof(key));
                }
            }

            this[key] = value;
        }

        public bool Remove(string key)
        {
            lock (sync)
            {
                return values.Remove(key);
            }
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            return TryGetValue(key, out T value) ? value : defaultValue;
        }

        /// <summary>
        /// Null when the key is missing, was not stored encrypted, or cannot be decrypted (for
        /// example a file copied from another user).
        /// </summary>
        public string GetEncryptedString(string key)
        {
            if (!TryGetValue(key, out EncryptedString encrypted) || string.IsNullOrEmpty(encrypted.Data))
            {
                return null;
            }

            try
            {
                var data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted.Data), Globals.DpapiEntropy, DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(data);
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Failed to decrypt the setting {key}.");
                return null;
            }
        }

        public void Save()
        {
            Dictionary<string, object> snapshot;
            lock (sync)
            {
                snapshot = new Dictionary<string, object>(values);
            }

            Write(SettingsFilePath, snapshot);
        }

        /// <summary>
        /// Forgets everything that belongs to the signed-in account, the Sentry user id included, and
        /// saves. Plugin-wide settings stay. Call InitializeProviders afterwards.
        /// </summary>
        public void ResetSettings()
        {
            lock (sync)
            {
                foreach (var key in values.Keys.Where(IsAccountKey).ToList())
                {
                    values.Remove(key);
                }

                values.Remove(SettingsProviderKeys.SentrySettingsProvider.SentryUserId);
            }

            Save();
        }

        public void InitializeProviders()
        {
            // The account settings read the file box of ShareFileSettings, so that comes first.
            AuthSettings = new AuthSettingsProvider(this);
            ShareFileSettings = new ShareFileSettings(this);
            PluginSettings = new PluginSettings(this);
            OutlookSettings = new OutlookAccountSettings(this, loggingService);
            SentrySettings = new SentrySettingsProvider(this, appConfigSettingsProvider);
        }

        /// <summary>
        /// Writes the current account's settings to a file of their own, named after the user id, so
        /// that they can be brought back when the same user signs in again.
        /// </summary>
        public void StashSettings()
        {
            var userId = ShareFileSettings?.User?.Id;
            if (string.IsNullOrWhiteSpace(userId))
            {
                loggingService.Info($"{LogPrefix} No user id; settings are not stashed.");
                return;
            }

            AuthSettings.Save();
            OutlookSettings.Save();
            ShareFileSettings.Save();

            Dictionary<string, object> stash;
            lock (sync)
            {
                stash = values.Where(entry => IsAccountKey(entry.Key)).ToDictionary(entry => entry.Key, entry => entry.Value);
            }

            Write(StashFilePath(userId), stash);
            loggingService.Info($"{LogPrefix} Stashed {stash.Count} settings.");
        }

        /// <summary>
        /// Puts the settings stashed for this user back in place, saves, removes the stash and
        /// reinitializes the providers. Does nothing when there is no stash.
        /// </summary>
        public void UnstashSettings(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                return;
            }

            var stashFilePath = StashFilePath(userId);
            if (!File.Exists(stashFilePath))
            {
                return;
            }

            var stash = Read(stashFilePath);
            lock (sync)
            {
                foreach (var entry in stash)
                {
                    values[entry.Key] = entry.Value;
                }
            }

            Save();
            File.Delete(stashFilePath);
            InitializeProviders();
            loggingService.Info($"{LogPrefix} Unstashed {stash.Count} settings.");
        }

        /// <summary>
        /// Settings of the signed-in account: all but the plugin-wide ones, the Sentry id and the
        /// legacy migration flag.
        /// </summary>
        private static bool IsAccountKey(string key)
        {
            return !key.StartsWith("PluginSettings.", StringComparison.Ordinal)
                && key != SettingsProviderKeys.SentrySettingsProvider.SentryUserId
                && key != ConvertedFromLegacyKey;
        }

        private static string StashFilePath(string userId)
        {
            var safeId = new string(userId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(Globals.AppDataPath, $"settings.{safeId}.cfg");
        }

        private EncryptedString Encrypt(string key, string text)
        {
            try
            {
                var data = ProtectedData.Protect(Encoding.Unicode.GetBytes(text), Globals.DpapiEntropy, DataProtectionScope.CurrentUser);
                return new EncryptedString { Data = Convert.ToBase64String(data) };
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Failed to encrypt the setting {key}; it is not stored.");
                return null;
            }
        }

        /// <summary>
        /// A missing or unreadable file gives an empty store; an entry whose type is unknown stays raw
        /// JSON for TryGetValue.
        /// </summary>
        private Dictionary<string, object> Read(string path)
        {
            var result = new Dictionary<string, object>();
            if (!File.Exists(path))
            {
                return result;
            }

            JObject root;
            try
            {
                using (var reader = new JsonTextReader(new StreamReader(path, Encoding.UTF8)) { DateParseHandling = DateParseHandling.None })
                {
                    root = JObject.Load(reader);
                }
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to read settings from {path}.");
                return result;
            }

            foreach (var property in root.Properties())
            {
                var entry = property.Value as JObject;
                var valueToken = entry?["Value"];
                if (valueToken == null || valueToken.Type == JTokenType.Null)
                {
                    continue;
                }

                var type = ResolveType((string)entry["Type"]);
                try
                {
                    result[property.Name] = type != null ? valueToken.ToObject(type, Serializer) : valueToken;
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, $"{LogPrefix} Setting {property.Name} cannot be read as {type}.");
                    result[property.Name] = valueToken;
                }
            }

            return result;
        }

        private void Write(string path, Dictionary<string, object> entries)
        {
            var root = new JObject();
            foreach (var entry in entries.OrderBy(e => e.Key, StringComparer.Ordinal))
            {
                var type = entry.Value is JToken ? null : entry.Value.GetType().AssemblyQualifiedName;
                root[entry.Key] = new JObject
                {
                    ["Type"] = type,
                    ["Value"] = JToken.FromObject(entry.Value, Serializer),
                };
            }

            // Written beside the target and then moved over it, so a failed write never leaves a
            // half-written settings file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temporaryPath = path + ".tmp";
            File.WriteAllText(temporaryPath, root.ToString(Formatting.Indented), Encoding.UTF8);
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            File.Move(temporaryPath, path);
        }

        /// <summary>
        /// Looks first among the loaded assemblies by simple name, since the host may have loaded the
        /// add-in from a folder the default probing does not search.
        /// </summary>
        private static Type ResolveType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            try
            {
                return Type.GetType(
                    typeName,
                    name => AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name) ?? Assembly.Load(name),
                    (assembly, name, ignoreCase) => assembly?.GetType(name, false, ignoreCase) ?? Type.GetType(name, false, ignoreCase),
                    false);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// A DPAPI-protected string as it is kept in the settings store (base64).
    /// </summary>
    public class EncryptedString
    {
        public string Data { get; set; }
    }
}
