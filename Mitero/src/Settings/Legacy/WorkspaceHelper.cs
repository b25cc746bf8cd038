/*
 * Moves data left by two older installs into the current Globals.AppDataPath and the
 * "Software\ShareFile\ShareFile For Outlook" registry key. The old data sits under the roaming
 * "ShareFile\Outlook" and "Obrotro\Obrotro Files for Outlook" folders and under legacy registry
 * keys. Each public method handles one kind of item and catches and logs its own failures, so one
 * failed move does not stop the others. Files are never overwritten: a move is skipped when the
 * destination exists. DeleteLegacyAppdataFolders removes both old folders recursively, so whatever
 * the other methods have not moved by then is lost.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Mitero.Enums;
using Mitero.Helpers;
using Mitero.Services;

namespace Mitero.Settings.Legacy
{
    public class WorkspaceHelper
    {
        private static readonly string OlpAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ShareFile\Outlook");
        private static readonly string ObrotroFilesAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Obrotro\Obrotro Files for Outlook");
        private const string LogPrefix = "[WorkspaceHelper]";
        private const string SettingsFile = "settings.cfg";
        private const string CFOOldSettingsKeyName = @"Software\Obrotro\Obrotro Files For Outlook";
        private const string SFOlpSettingsKeyName = @"Software\Obrotro\ShareFile\SFOLP";
        private const string AutoUpdateKeyNameOld = @"Software\Obrotro\ShareFile Outlook Plug-in";
        private const string MigratedObrotroFilesLogFileName = "log_cfo.txt";
        private const string MigratedOlpLogFileName = "log_olp.txt";

        public static void MigrateSettingsFile()
        {
            string srcOlpSettingsFile = Path.Combine(OlpAppDataPath, SettingsFile);
            string srcObrotroFilesSettingsFile = Path.Combine(ObrotroFilesAppDataPath, SettingsFile);
            // The Obrotro Files copy goes first. Since an existing destination is never
            // overwritten, it wins when both old files exist.
            MigrateSettingsFileInternal(srcObrotroFilesSettingsFile);
            MigrateSettingsFileInternal(srcOlpSettingsFile);
        }

        private static void MigrateSettingsFileInternal(string srcFile)
        {
            var destFile = Path.Combine(Globals.AppDataPath, SettingsFile);

            if (File.Exists(destFile) || !File.Exists(srcFile))
            {
                return;
            }

            // If File.Move throws, the error is logged and the source is left where it was for the
            // next call to try again.
            try
            {
                File.Move(srcFile, destFile);

                LoggingHelper.LoggingService.Info($"{LogPrefix} Settings file moved successfully from {srcFile} to {destFile}.");
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Moving Settings file from {srcFile} to {destFile} failed");
            }
        }

        public static void MigrateTempFolders()
        {
            // Same order as the settings file: the Obrotro Files folders are moved before the older
            // ShareFile ones.
            MigrateTempFoldersInternal(ObrotroFilesAppDataPath);
            MigrateTempFoldersInternal(OlpAppDataPath);
        }

        private static void MigrateTempFoldersInternal(string folderPath)
        {
            try
            {
                // Only a true result from MoveSubDirectories is logged; a false result is silent.
                if (DirectoryHelper.MoveSubDirectories(folderPath, Globals.AppDataPath))
                {
                    LoggingHelper.LoggingService.Info($"{LogPrefix} Temp folders moved successfully from {folderPath} to {Globals.AppDataPath}");
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Moving Temp folders from {folderPath} to {Globals.AppDataPath} failed");
            }
        }

        /// <summary>
        /// Unlike the settings file, each legacy log gets its own destination name (log_cfo.txt or
        /// log_olp.txt), so both can be kept.
        /// </summary>
        public static void MigrateLogFile()
        {
            string srcOlp = Path.Combine(OlpAppDataPath, "log.txt");
            string srcObrotro = Path.Combine(ObrotroFilesAppDataPath, "log.txt");
            MigrateLogFileInternal(srcObrotro, MigratedObrotroFilesLogFileName);
            MigrateLogFileInternal(srcOlp, MigratedOlpLogFileName);
        }

        private static void MigrateLogFileInternal(string logFile, string newFileName)
        {
            // The move runs on a new background thread, so this method returns before the file is
            // moved and the two log moves can run at the same time. Being a background thread, it
            // does not keep the process alive if the process exits first.
            new Thread(() =>
            {
                string destFile = Path.Combine(Globals.AppDataPath, newFileName);

                if (!File.Exists(logFile) || File.Exists(destFile))
                {
                    return;
                }

                try
                {
                    File.Move(logFile, destFile);

                    LoggingHelper.LoggingService.Info($"{LogPrefix} {logFile} copied as {newFileName} successfully");
                }
                catch (Exception ex)
                {
                    LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Migrating Log file {logFile} as {newFileName} failed");
                }
            })
            { IsBackground = true }.Start();
        }

        public static void MigrateRegistryEntries()
        {
            try
            {
                var registryService = ServiceLocator.Current.GetInstance<IRegistryService>();
                // Per-machine installs read the old keys under HKEY_LOCAL_MACHINE, and all others
                // under HKEY_CURRENT_USER. Both old keys are moved into the same destination key.
                var regBase = registryService.InstallContext == InstallContext.PerMachine ? Registry.LocalMachine : Registry.CurrentUser;
                MigrateKey(regBase, CFOOldSettingsKeyName);
                MigrateKey(regBase, SFOlpSettingsKeyName);
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Migrating Registry entries from Obrotro to ShareFile failed.");
            }
        }

        public static void MigrateAutoUpdateRegistryEntries()
        {
            // Always works under HKEY_CURRENT_USER, whatever the install context, and covers the
            // old settings key as well as the old auto-update key.
            var regBase = Registry.CurrentUser;

            try
            {
                MigrateKey(regBase, CFOOldSettingsKeyName);
                MigrateKey(regBase, AutoUpdateKeyNameOld);
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Migrating Auto Update Registry entries from Obrotro to ShareFile failed.");
            }
        }

        private static void MigrateKey(RegistryKey baseKey, string keyName)
        {
            try
            {
                // OpenSubKey returns null for a missing key, so an absent legacy key is skipped
                // without logging. Errors are caught inside this method, so one key failing does
                // not stop the next.
                if (baseKey.OpenSubKey(keyName) == null)
                {
                    return;
                }

                RegistryHelper.MoveRegistryEntries(baseKey, keyName, @"Software\ShareFile\ShareFile For Outlook");
                LoggingHelper.LoggingService.Info($@"{LogPrefix} Migrated Registry entries from {keyName} to Software\ShareFile\ShareFile For Outlook successfully");
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $@"{LogPrefix} Migrating Registry entries from {keyName} to Software\ShareFile\ShareFile For Outlook failed.");
            }
        }

        public static void DeleteLegacyAppdataFolders()
        {
            DeleteLegacyAppdataFolder(OlpAppDataPath);
            DeleteLegacyAppdataFolder(ObrotroFilesAppDataPath);
        }

        private static void DeleteLegacyAppdataFolder(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                return;
            }

            // Recursively delete anything we might have missed
            try
            {
                Directory.Delete(folderPath, true);
                LoggingHelper.LoggingService.Info($"{LogPrefix} Deleted old Appdata folder {folderPath}");
            }
            catch (Exception ex)
            {
                // A failed delete is only logged, at Info level, and the folder stays in place.
                LoggingHelper.LoggingService.Info(ex, $"{LogPrefix} failed to delete {folderPath}");
            }
        }
    }
}
