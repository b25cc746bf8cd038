/*
 * Holds plugin-wide preferences as properties. The constructor loads all of them from the settings
 * store and creates the ids where none exist. Save writes each property back under its key and
 * then persists the store. The what's-new version is looked up first through a registry service
 * taken from the service locator. Ids created during load are put into the in-memory store at
 * once, but they reach disk only when some Save runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mitero.Services;
using ShareFile.Api.Client.Models;
using Keys = Mitero.Settings.SettingsProviderKeys.PluginSettings;

namespace Mitero.Settings
{
    /// <summary>
    /// Plugin-wide settings, read once in the constructor; nothing reaches storage until Save.
    /// The instance and analytics ids are created on first use and kept from then on.
    /// </summary>
    public class PluginSettings : IPluginSettings
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly IRegistryService registryService;

        public PluginSettings(ISettingsProvider settingsProvider)
        {
            this.settingsProvider = settingsProvider ?? throw new ArgumentNullException(nameof(settingsProvider));
            // Load calls this through ?., so a null instance falls back to the settings key.
            this.registryService = ServiceLocator.Current.GetInstance<IRegistryService>();

            Load();
        }

        public string InstanceID { get; private set; }
        public string AnalyticsID { get; private set; }
        public CultureInfo BannerResourceCulture { get; set; }
        public Version WhatsNewVersion { get; set; }
        public Dictionary<WorkflowType, bool> SkipWorkflowHelp { get; } = new Dictionary<WorkflowType, bool>();
        public DateTime DisplayUpdateInstalledUntil { get; set; }
        /// <summary>
        /// DateTime.MinValue, the load default, means the notice is never shown.
        /// </summary>
        public bool ShouldDisplayUpdateInstalled => DateTime.Now < DisplayUpdateInstalledUntil;
        public bool SkipNavigationWarning { get; set; }

        public void Save()
        {
            settingsProvider[Keys.InstanceId] = InstanceID;
            settingsProvider[Keys.AnalyticsId] = AnalyticsID;
            // Stored as the culture name. With SettingsProvider, assigning null here removes the
            // key.
            settingsProvider[Keys.BannerResourceCulture] = BannerResourceCulture?.Name;
            settingsProvider[Keys.LegacyWhatsNewVersion] = WhatsNewVersion;
            // Wrapped in Boxed so the entry is a class instance. Load reads it back as
            // Boxed<DateTime>, with MinValue as the default.
            settingsProvider[Keys.DisplayUpdateInstalledUntil] = new Boxed<DateTime>(DisplayUpdateInstalledUntil);
            settingsProvider[Keys.SkipNavigationWarning] = SkipNavigationWarning;

            foreach (var entry in SkipWorkflowHelp)
            {
                // The key is the prefix plus the enum member's name, so renaming a WorkflowType
                // member leaves its stored flag unread. Entries set to false are saved too.
                settingsProvider[Keys.SkipWorkflowHelpPrefix + entry.Key] = entry.Value;
            }

            settingsProvider.Save();
        }

        private void Load()
        {
            InstanceID = settingsProvider.GetValueOrDefault<string>(Keys.InstanceId);
            if (string.IsNullOrWhiteSpace(InstanceID))
            {
                // The "N" format gives 32 hex digits without hyphens, unlike AnalyticsID, which
                // uses the hyphenated default form.
                InstanceID = Guid.NewGuid().ToString("N");
                // Put into the store right away, so any later Save of the shared store also
                // persists the new id.
                settingsProvider[Keys.InstanceId] = InstanceID;
            }

            AnalyticsID = settingsProvider.GetValueOrDefault<string>(Keys.AnalyticsId);
            if (string.IsNullOrWhiteSpace(AnalyticsID))
            {
                AnalyticsID = Guid.NewGuid().ToString();
                settingsProvider[Keys.AnalyticsId] = AnalyticsID;
            }

            BannerResourceCulture = LoadBannerCulture();

            // The registry value is written by the installer and by UpdateService; the settings key
            // is the older place.
            WhatsNewVersion = Version.TryParse(registryService?.GetWhatsNewVersion(), out var registryVersion)
                ? registryVersion
                : settingsProvider.GetValueOrDefault<Version>(Keys.LegacyWhatsNewVersion);

            DisplayUpdateInstalledUntil = settingsProvider.GetValueOrDefault(Keys.DisplayUpdateInstalledUntil, new Boxed<DateTime>(DateTime.MinValue)).Value;
            SkipNavigationWarning = settingsProvider.GetValueOrDefault(Keys.SkipNavigationWarning, false);

            // Only keys that are present and readable as bool are added, so a workflow with
            // nothing stored has no dictionary entry rather than a false one.
            foreach (var workflowType in Enum.GetValues(typeof(WorkflowType)).OfType<WorkflowType>())
            {
                if (settingsProvider.TryGetValue(Keys.SkipWorkflowHelpPrefix + workflowType, out bool skip))
                {
                    SkipWorkflowHelp[workflowType] = skip;
                }
            }
        }

        /// <summary>
        /// The culture name stored by Save, else the LCID migrated from the older config file; an
        /// unknown culture reads as none.
        /// </summary>
        private CultureInfo LoadBannerCulture()
        {
            try
            {
                var name = settingsProvider.GetValueOrDefault<string>(Keys.BannerResourceCulture);
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return CultureInfo.GetCultureInfo(name);
                }

                // The older LCID entry; zero or a negative value counts as unset. For example,
                // 1033 gives en-US.
                if (settingsProvider.TryGetValue(Keys.BannerTextCultureId, out Boxed<int> cultureId) && cultureId.Value > 0)
                {
                    return CultureInfo.GetCultureInfo(cultureId.Value);
                }
            }
            catch (CultureNotFoundException)
            {
            }

            // Only CultureNotFoundException is caught here; any other exception propagates out of
            // the constructor.
            return null;
        }
    }
}
