using System;
using System.Collections.Generic;
using System.Globalization;
using ShareFile.Api.Client.Models;

namespace Mitero.Settings
{
    /// <summary>
    /// Plugin-wide settings that do not depend on the account.
    /// </summary>
    public interface IPluginSettings
    {
        string InstanceID { get; }
        string AnalyticsID { get; }
        CultureInfo BannerResourceCulture { get; set; }
        Version WhatsNewVersion { get; set; }
        Dictionary<WorkflowType, bool> SkipWorkflowHelp { get; }
        DateTime DisplayUpdateInstalledUntil { get; set; }

        /// <summary>
        /// flag to show update message to user after upgrade
        /// </summary>
        bool ShouldDisplayUpdateInstalled { get; }
        /// <summary>
        /// Changes are persisted only when Save is called.
        /// </summary>
        bool SkipNavigationWarning { get; set; }

        /// <summary>
        /// Called to explicitly save settings
        /// </summary>
        void Save();
    }
}
