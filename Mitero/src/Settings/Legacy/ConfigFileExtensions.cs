using static Mitero.Helpers.LoggingHelper;
using ShareFile.Tidbits;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;


namespace Mitero.Settings.Legacy
{
    public static class ConfigFileExtensions
    {
        /// <summary>
        /// Deletes the specified entry from the specified config file. This deletes the file itself.
        /// </summary>
        public static void Remove(this ConfigFile configFile, string fileName, ConfigFileLocation location)
        {
            if (configFile == null)
                throw new ArgumentNullException("configFile");

            // Delete the local file
            var realFilePath = configFile.GetRealPath(fileName, location);

            // if the folder dir doesn't exist, nothing to do
            var dirNameForFolderItself = Path.GetDirectoryName(realFilePath);
            // Returns early when the path has no directory part or the folder is gone.
            if (string.IsNullOrWhiteSpace(dirNameForFolderItself) || !Directory.Exists(dirNameForFolderItself))
                return;

            // guard against some user deleting the file themselves
            if (File.Exists(realFilePath))
                File.Delete(realFilePath);
        }


        /// <summary>
        /// Use DPAPI to decrypt the entry with the specified key in the specified config file. (If needed, this could be extended
        /// to support a hidden key within our solution.)
        /// </summary>
        public static string GetEncryptedString(this ConfigFile configFile, string key)
        {
            if (configFile == null)
                throw new ArgumentNullException("configFile");

            string value = null;

            if (!String.IsNullOrEmpty(key))
            {
                try
                {
                    var b64Str = configFile[key];
                    if (!String.IsNullOrEmpty(b64Str))
                    {
                        var encData = Convert.FromBase64String(b64Str);
                        // CurrentUser scope plus the shared entropy, so only the same Windows user
                        // can read the value back. A config copied to another account fails here
                        // and yields null.
                        var data = ProtectedData.Unprotect(encData, Globals.DpapiEntropy, DataProtectionScope.CurrentUser);
                        // Must stay Unicode (UTF-16) to match the encoding used by
                        // SetEncryptedString.
                        value = Encoding.Unicode.GetString(data);
                    }
                }
                catch (Exception e)
                {
                    LoggingService.Error(e, string.Format("Failed to decrypt the key [{0}].", key));
                    // swallow exceptions here as failing to be able to decrypt this value is not important enough to bubble up.
                }
            }
            else
            {
                LoggingService.Error("Error getting encrypted string in config file: key is null or empty");
            }
            
            return value;
        }


        /// <summary>
        /// Use DPAPI to encrypt the specified value, and key it with the specified key, in the specified config file. (If needed, this could be
        /// extended to support a hidden key within our solution.)
        /// </summary>
        public static void SetEncryptedString(this ConfigFile configFile, string key, string value)
        {
            if (configFile == null)
                throw new ArgumentNullException("configFile");

            if (String.IsNullOrEmpty(key))
            {
                LoggingService.Error("Error setting encrypted string in config file: key is null or empty");
                return;
            }

            // An empty value is refused, and any existing stored entry is left as it is.
            if (String.IsNullOrEmpty(value))
            {
                LoggingService.Error(string.Format("Error setting encrypted string in config file: key=[{0}], value is null or empty", key));
                return;
            }

            try
            {
                var data = ProtectedData.Protect(Encoding.Unicode.GetBytes(value), Globals.DpapiEntropy, DataProtectionScope.CurrentUser);
                configFile[key] = Convert.ToBase64String(data);
            }
            catch (Exception e)
            {
                LoggingService.Error(e, string.Format("Failed to encrypt key: [{0}]", key));
                // swallow exceptions here as failing to be able to encrypt this value is not important enough to bubble up.
            }
        }


        public static LegacyOutlookSettings.InfoLevel GetDownloadInfoLevel(this ConfigFile configFile)
        {
            // Login takes priority over info when both flags are 1. No flags, or flags of 0, give
            // Anonymous.
            if (configFile.Contains("def_sendLogin") && configFile.GetInt32("def_sendLogin") == 1)
                return LegacyOutlookSettings.InfoLevel.LoginRequired;

            if (configFile.Contains("def_sendInfo") && configFile.GetInt32("def_sendInfo") == 1)
                return LegacyOutlookSettings.InfoLevel.NameAndEmail;

            return LegacyOutlookSettings.InfoLevel.Anonymous;
        }

        public static LegacyOutlookSettings.InfoLevel GetRequestInfoLevel(this ConfigFile configFile)
        {
            if (configFile.Contains("def_requestLogin") && configFile.GetInt32("def_requestLogin") == 1)
                return LegacyOutlookSettings.InfoLevel.LoginRequired;

            if (configFile.Contains("def_requestInfo") && configFile.GetInt32("def_requestInfo") == 1)
                return LegacyOutlookSettings.InfoLevel.NameAndEmail;

            return LegacyOutlookSettings.InfoLevel.Anonymous;
        }

        public static LegacyOutlookSettings.InfoLevel GetEncryptedEmailInfoLevel(this ConfigFile configFile)
        {
            if (configFile.Contains("def_eeLogin") && configFile.GetInt32("def_eeLogin") == 1)
                return LegacyOutlookSettings.InfoLevel.LoginRequired;

            if (configFile.Contains("def_eeInfo") && configFile.GetInt32("def_eeInfo") == 1)
                return LegacyOutlookSettings.InfoLevel.NameAndEmail;

            return LegacyOutlookSettings.InfoLevel.Anonymous;
        }
    }
}
