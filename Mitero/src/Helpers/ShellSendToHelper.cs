/*
 * Makes sure the current user has a Send To shortcut. It finds the Send To folder in the registry
 * and deletes older shortcuts under both their English and localized names. When neither the
 * English nor the localized name of the current shortcut exists, it starts a bundled executable
 * with /i. English names come from the resource manager with the "en" culture and localized names
 * from the Localized class. Failures are logged and not thrown.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Resources;
using Mitero.Localization;
using Microsoft.Win32;

namespace Mitero.Helpers
{
    public static class ShellSendToHelper
    {
        private static readonly ResourceManager resourceManager = new ResourceManager(typeof(Localized));
        private const string LogPrefix = "[ShellSendToHelper]";

        public static void InstallSendTo()
        {
            try
            {
                // Shell Folders is read first, and User Shell Folders only when SendTo is missing
                // there. If a key itself is missing, the null key throws and the outer catch logs
                // the error.
                var sendToRegKey =
                    Registry.CurrentUser.OpenSubKey(
                        @"Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                var sendToFolder = sendToRegKey.GetValue("SendTo");
                if (sendToFolder == null)
                {
                    sendToRegKey.Close();
                    sendToRegKey =
                        Registry.CurrentUser.OpenSubKey(
                            @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders");
                    sendToFolder = sendToRegKey.GetValue("SendTo");
                }
                sendToRegKey.Close();

                var sendToFolderPath = sendToFolder.ToString();

                // Legacy shortcuts are removed before the existence check below, so they are never
                // counted as the current shortcut.
                RemoveLegacySendToLink(sendToFolderPath);

                var linkname_en = GetEnglishString("Mail_recipient_with_ShareFile_lnk");
                var linkName = Localized.Mail_recipient_with_ShareFile_lnk;
                // The executable is looked for next to the running assembly. CodeBase gives a file
                // URI, LocalPath turns it into a path, and the directory of that path is joined
                // with the executable name.
                var fileSendToExe = Path.Combine(
                    new FileInfo(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath).
                        DirectoryName, "CFSendTo.exe");

                var ExistsShortCut_en = File.Exists(Path.Combine(sendToFolderPath, linkname_en));
                var ExistsShortCut = File.Exists(Path.Combine(sendToFolderPath, linkName));
                // Both names are checked because the shortcut may exist under the English name or
                // under the current UI language's name.
                if (!ExistsShortCut_en && !ExistsShortCut)
                {
                    if (File.Exists(fileSendToExe))
                    {
                        LoggingHelper.LoggingService.Info($"{LogPrefix} Installing SendTo shortcut for the current user");
                        var psi = new ProcessStartInfo(fileSendToExe, "/i")
                        {
                            WindowStyle = ProcessWindowStyle.Hidden
                        };
                        var process = new Process {StartInfo = psi};
                        // The process is started and not waited for, so the shortcut may not exist
                        // yet when this method returns.
                        process.Start();
                    }
                    else
                    {
                        LoggingHelper.LoggingService.Error($"{LogPrefix} Error installing SendTo shortcut. Executable not found {fileSendToExe}");
                    }
                }
            }
            catch (Exception ex_SendTo)
            {
                LoggingHelper.LoggingService.Error(ex_SendTo, $"{LogPrefix} Error installing SendTo shortcut");
            }
        }

        private static void RemoveLegacySendToLink(string folder)
        {
            try
            {
                // Both deletions share one try block, so an exception on the English name skips
                // the localized name, and the error is logged.
                var existingLegacyShortcutName = Path.Combine(folder,
                    GetEnglishString("Mail_recipient_with_ObrotroFiles_lnk"));

                if (File.Exists(existingLegacyShortcutName))
                {
                    File.Delete(existingLegacyShortcutName);
                }

                existingLegacyShortcutName = Path.Combine(folder, Localized.Mail_recipient_with_ObrotroFiles_lnk);

                if (File.Exists(existingLegacyShortcutName))
                {
                    File.Delete(existingLegacyShortcutName);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to remove old Obrotro SendTo shortcut.");
            }
        }

        private static string GetEnglishString(string stringName)
        {
            try
            {
                // A missing resource (null) and any exception both give an empty string.
                return resourceManager.GetString(stringName, CultureInfo.GetCultureInfo("en")) ?? string.Empty;
            }
            catch(Exception ex)
            {
                LoggingHelper.LoggingService.Error(ex, $"{LogPrefix} Unable to get English version of string {stringName}");
                return string.Empty;
            }
        }
    }
}
