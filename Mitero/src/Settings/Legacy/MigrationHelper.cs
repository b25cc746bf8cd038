/*
 * Copies values from the legacy roaming "config.cfg" into the current settings store and
 * per-account Outlook settings, then deletes the old file. MigrateAll loads the file and, only
 * when it loaded, runs the account, generic, auth and ShareFile steps in that order. Each step
 * maps a legacy key to a new "Section.Name" key only when the legacy key is present. The settings
 * store is saved once after all four steps, and the old file is removed only after that save. Any
 * exception stops the remaining steps and is logged, leaving the old file in place so a later run
 * tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ShareFile.Api.Client.Models;
using ShareFile.Tidbits;
using Mitero.Enums;
using Mitero.Helpers;
using Mitero.Settings;
using Mitero.Services;
using Mitero.Wpf.Enumerations;
using ShareAccessLevel = Mitero.Wpf.Enumerations.ShareAccessLevel;

namespace Mitero.Settings.Legacy
{
    public static class MigrationHelper
    {
        private const string ConfigFilePath = @"ShareFile\Outlook\config.cfg";
        private const string LogPrefix = "[MigrationHelper]";

        public static void MigrateAll(ISettingsProvider settingsProvider, IOutlookAccountSettings outlookAccountSettings)
        {
            try
            {
                // When cf.Loaded is false, none of the steps run and no file is removed.
                ConfigFile cf = new ConfigFile(ConfigFilePath, ConfigFileLocation.Roaming);

                if (cf.Loaded)
                {
                    // The account step runs first and saves the account settings itself. The other
                    // three only write to settingsProvider, which is persisted by the Save below.
                    MigrateOutlookAccountSettings(cf, settingsProvider, outlookAccountSettings);
                    MigrateGenericSettings(cf, settingsProvider);
                    MigrateAuthSettings(cf, settingsProvider);
                    MigrateShareFileSettings(cf, settingsProvider);

                    settingsProvider.Save();
                    LoggingHelper.LoggingService.Info($"{LogPrefix} Migrated Settings from config.cfg to settings.cfg");

                    cf.Remove(ConfigFilePath, ConfigFileLocation.Roaming);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Error Migrating settings from config file");
            }
        }

        private static void MigrateGenericSettings(ConfigFile cf, ISettingsProvider settingsProvider)
        {
            if (cf.Contains("ganalyticsid"))
            {
                settingsProvider["PluginSettings.AnalyticsId"] = cf["ganalyticsid"];
            }

            if (cf.Contains("instanceid"))
            {
                settingsProvider["PluginSettings.InstanceId"] = cf["instanceid"];
            }

            if (cf.Contains("bannertextcultureid"))
            {
                settingsProvider["PluginSettings.BannerTextCultureId"] = new Boxed<int>(cf.GetInt32("bannertextcultureid"));
            }

            // new Version throws on a malformed string, which skips every later step through the
            // catch in MigrateAll; the same holds for "maxcanaryversion" below.
            if (cf.Contains("whatsnewversion"))
            {
                settingsProvider["PluginSettings.WhatsNewVersion"] = new Version(cf["whatsnewversion"]);
            }

            // One flag per WorkflowType member: a member named X is read from "XSkipHelp" and
            // written to "PluginSettings.SkipWorkflowHelpX". Only a stored 1 becomes true; any
            // other integer becomes false.
            foreach (var wfType in Enum.GetValues(typeof(WorkflowType)).OfType<WorkflowType>())
            {
                if (cf.Contains(wfType + "SkipHelp"))
                {
                    settingsProvider["PluginSettings.SkipWorkflowHelp" + wfType] = cf.GetInt32(wfType + "SkipHelp") == 1;
                }
            }
        }

        private static void MigrateAuthSettings(ConfigFile cf, ISettingsProvider settingsProvider)
        {
            if (cf.Contains("subdomain"))
            {
                settingsProvider["AuthSettingsProvider.Subdomain"] = cf["subdomain"];
            }

            // The legacy "tld" key is stored as the app control plane.
            if (cf.Contains("tld"))
            {
                settingsProvider["AuthSettingsProvider.AppControlPlane"] = cf["tld"];
            }

            if (cf.Contains("apicp"))
            {
                settingsProvider["AuthSettingsProvider.ApiControlPlane"] = cf["apicp"];
            }

            // AuthSettingsProvider.Load removes this key the next time it runs.
            if (cf.Contains("username"))
            {
                settingsProvider["AuthSettingsProvider.UserName"] = cf["username"];
            }

            if (cf.Contains("oauthaccesstoken"))
            {
                settingsProvider["AuthSettingsProvider.AccessToken"] = cf["oauthaccesstoken"];
            }

            if (cf.Contains("oauthrefreshtoken"))
            {
                settingsProvider["AuthSettingsProvider.RefreshToken"] = cf["oauthrefreshtoken"];
            }

            // An unparseable expiration is stored as DateTimeOffset.MinValue, which
            // AuthSettingsProvider.IsTokenExpired reports as expired. The migrated token then
            // reads as expired instead of the whole migration failing.
            if (cf.Contains("oauthtokenexpiration"))
            {
                DateTimeOffset expiration;

                settingsProvider["AuthSettingsProvider.TokenExpiration"] = new Boxed<DateTimeOffset>(
                    DateTimeOffset.TryParse(cf["oauthtokenexpiration"], out expiration) ? expiration : DateTimeOffset.MinValue);
            }
        }

        private static void MigrateShareFileSettings(ConfigFile cf, ISettingsProvider settingsProvider)
        {
            if (cf.Contains("subdomainlist"))
            {
                // The value is split on commas without trimming: "a,b" gives ["a","b"], "a, b"
                // gives ["a"," b"], and an empty value gives a list holding one empty string.
                settingsProvider["ShareFileSettings.Subdomains"] = cf["subdomainlist"].Split(',').ToList();
            }

            if (cf.Contains("userfullname"))
            {
                settingsProvider["ShareFileSettings.UserFullName"] = cf["userfullname"];
            }

            // Same 0/1 convention as the workflow flags: only 1 maps to true, here and in the
            // other GetInt32 flags below.
            if (cf.Contains("enableEE"))
            {
                settingsProvider["ShareFileSettings.EncryptedEmailEnabled"] = cf.GetInt32("enableEE") == 1;
            }

            if (cf.Contains("enableWorkflows"))
            {
                settingsProvider["ShareFileSettings.WorkflowsEnabled"] = cf.GetInt32("enableWorkflows") == 1;
            }

            if (cf.Contains("isArchiveAccount"))
            {
                settingsProvider["ShareFileSettings.IsArchiveAccount"] = cf.GetInt32("isArchiveAccount") == 1;
            }

            if (cf.Contains("reqtargetname"))
            {
                settingsProvider["ShareFileSettings.RequestTargetFolderName"] = cf["reqtargetname"];
            }

            if (cf.Contains("reqtargetid"))
            {
                settingsProvider["ShareFileSettings.RequestTargetFolderId"] = cf["reqtargetid"];
            }

            if (cf.Contains("canusefilebox"))
            {
                settingsProvider["ShareFileSettings.CanUseFileBox"] = cf.GetInt32("canusefilebox") == 1;
            }

            if (cf.Contains("fileBoxZoneId"))
            {
                settingsProvider["ShareFileSettings.FileBoxZoneId"] = cf["fileBoxZoneId"];
            }

            if (cf.Contains("share_max_expiration"))
            {
                settingsProvider["ShareFileSettings.ShareMaxExpirationDays"] = new Boxed<int>(cf.GetInt32("share_max_expiration"));
            }

            if (cf.Contains("maxcanaryversion"))
            {
                settingsProvider["ShareFileSettings.MaxCanaryVersion"] = new Version(cf["maxcanaryversion"]);
            }                        
        }

        /// <summary>
        /// Copies per-account Outlook options from the legacy file into outlookAccountSettings,
        /// guarded by the "ConvertedFromLegacy" flag in the settings store. Each option is copied
        /// only when ShouldMigrate accepts it. The value returned by Set on the current setting is
        /// assigned back to the property.
        /// </summary>
        private static void MigrateOutlookAccountSettings(ConfigFile cf, ISettingsProvider settingsProvider, IOutlookAccountSettings outlookAccountSettings)
        {
            bool convertedFromLegacy;
            settingsProvider.TryGetValue("ConvertedFromLegacy", out convertedFromLegacy);

            // Once a run has set the flag, later runs leave the account settings alone, even if
            // config.cfg still exists because a later step threw.
            if (convertedFromLegacy)
            {
                return;
            }

            var legacySettings = new LegacyOutlookSettings(new OutlookInformation(), cf);

            if (ShouldMigrate(legacySettings.InfoForDownload))
            {
                // The three info-level options are converted through ToShareAccessLevel, since the
                // legacy InfoLevel and ShareAccessLevel are different enums. Every other option
                // copies its value unchanged.
                outlookAccountSettings.InfoForDownload = outlookAccountSettings.InfoForDownload.Set(ToShareAccessLevel(legacySettings.InfoForDownload.Value));
            }

            if (ShouldMigrate(legacySettings.InfoForUpload))
            {
                outlookAccountSettings.InfoForUpload = outlookAccountSettings.InfoForUpload.Set(ToShareAccessLevel(legacySettings.InfoForUpload.Value));
            }

            if (ShouldMigrate(legacySettings.InfoForEncryptedEmail))
            {
                outlookAccountSettings.InfoForEncryptedEmail = outlookAccountSettings.InfoForEncryptedEmail.Set(ToShareAccessLevel(legacySettings.InfoForEncryptedEmail.Value));
            }

            if (ShouldMigrate(legacySettings.NotifyOnDownload))
            {
                outlookAccountSettings.NotifyOnDownload = outlookAccountSettings.NotifyOnDownload.Set(legacySettings.NotifyOnDownload.Value);
            }

            if (ShouldMigrate(legacySettings.NotifyOnUpload))
            {
                outlookAccountSettings.NotifyOnUpload = outlookAccountSettings.NotifyOnUpload.Set(legacySettings.NotifyOnUpload.Value);
            }

            if (ShouldMigrate(legacySettings.NotifyOnEncryptedEmailRead))
            {
                outlookAccountSettings.NotifyOnEncryptedEmailRead = outlookAccountSettings.NotifyOnEncryptedEmailRead.Set(legacySettings.NotifyOnEncryptedEmailRead.Value);
            }

            if (ShouldMigrate(legacySettings.MaxDownloads))
            {
                outlookAccountSettings.MaxDownloads = outlookAccountSettings.MaxDownloads.Set(legacySettings.MaxDownloads.Value);
            }

            if (ShouldMigrate(legacySettings.MaxDownloadsEE))
            {
                outlookAccountSettings.MaxDownloadsEE = outlookAccountSettings.MaxDownloadsEE.Set(legacySettings.MaxDownloadsEE.Value);
            }

            if (ShouldMigrate(legacySettings.LinkExpiration))
            {
                outlookAccountSettings.LinkExpiration = outlookAccountSettings.LinkExpiration.Set(legacySettings.LinkExpiration.Value);
            }

            if (ShouldMigrate(legacySettings.LinkExpirationEE))
            {
                outlookAccountSettings.LinkExpirationEE = outlookAccountSettings.LinkExpirationEE.Set(legacySettings.LinkExpirationEE.Value);
            }

            if (ShouldMigrate(legacySettings.RequestMask))
            {
                outlookAccountSettings.RequestMask = outlookAccountSettings.RequestMask.Set(legacySettings.RequestMask.Value);
            }

            if (ShouldMigrate(legacySettings.SendMask))
            {
                outlookAccountSettings.SendMask = outlookAccountSettings.SendMask.Set(legacySettings.SendMask.Value);
            }

            if (ShouldMigrate(legacySettings.UseBanner))
            {
                outlookAccountSettings.UseBanner = outlookAccountSettings.UseBanner.Set(legacySettings.UseBanner.Value);
            }

            if (ShouldMigrate(legacySettings.BannerHTML))
            {
                outlookAccountSettings.BannerHTML = outlookAccountSettings.BannerHTML.Set(legacySettings.BannerHTML.Value);
            }

            if (ShouldMigrate(legacySettings.AutoConvert))
            {
                outlookAccountSettings.AutoConvert = outlookAccountSettings.AutoConvert.Set(legacySettings.AutoConvert.Value);
            }

            if (ShouldMigrate(legacySettings.ConvertAboveMBs))
            {
                outlookAccountSettings.ConvertAboveMBs = outlookAccountSettings.ConvertAboveMBs.Set(legacySettings.ConvertAboveMBs.Value);
            }

            if (ShouldMigrate(legacySettings.AttachLinkToFiles))
            {
                outlookAccountSettings.AttachLinkToFiles = outlookAccountSettings.AttachLinkToFiles.Set(legacySettings.AttachLinkToFiles.Value);
            }

            // The flag is set before the account settings are saved, but it only reaches storage
            // through the settingsProvider.Save that MigrateAll calls after the remaining steps.
            settingsProvider["ConvertedFromLegacy"] = true;
            outlookAccountSettings.Save();
        }

        /// <summary>
        /// A legacy value is copied only if it differs from the default and its origin is Local or
        /// LocalPersonalized. Values from any other origin are not copied.
        /// </summary>
        private static bool ShouldMigrate<T>(IOutlookSetting<T> setting)
        {
            return !setting.IsDefaultValue
                && (setting.Origin == OutlookSettingOrigin.Local || setting.Origin == OutlookSettingOrigin.LocalPersonalized);
        }

        /// <summary>
        /// NameAndEmail and LoginRequired map by name. Every other InfoLevel, including values
        /// outside the enum, becomes Anonymous.
        /// </summary>
        private static ShareAccessLevel ToShareAccessLevel(LegacyOutlookSettings.InfoLevel infoLevel)
        {
            switch (infoLevel)
            {
                case LegacyOutlookSettings.InfoLevel.NameAndEmail:
                    return ShareAccessLevel.NameAndEmail;

                case LegacyOutlookSettings.InfoLevel.LoginRequired:
                    return ShareAccessLevel.LoginRequired;

                default:
                    return ShareAccessLevel.Anonymous;
            }
        }
    }
}
