/*
 * Reads and writes Windows registry settings for the add-in and reads operating-system version
 * data. Most reads go through GetRegistryValueObject6432, which tries the given hive view and then
 * its 32-bit view, and delegates to GetRegObj for the open-read-close sequence. Both log errors
 * and return null instead of throwing. Writers create missing key chains as needed. Other helpers
 * clear stored zone credentials, register the add-in on the do-not-disable list, track the
 * what's-new and dialog flags, and recursively move a key tree.
 */
using System;
using Mitero.Enums;
using Mitero.Services;
using Microsoft.Win32;

namespace Mitero.Helpers
{
	public static class RegistryHelper
	{
		const string LogPrefix = "[RegistryHelper]";

		/// <summary>
		/// Settings live under this path in HKCU, or in HKLM for per-machine installs when read
		/// through the upload helpers.
		/// </summary>
		public const string SettingsKeyName = @"Software\ShareFile\ShareFile For Outlook";
		private const string ZonesKeyName = @"Zones";

		private const string UploadTimeoutValueName = "UploadTimeoutMs";
		private const string UploadChunkSizeValueName = "UploadChunkSizeKB";

		private const string OsVersionKeyName = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
		private const string OsVersionValueName = "CurrentVersion";
		private const string OsBuildValueName = "CurrentBuild";
		private const string OsCurrentMajorVersionNumberValueName = "CurrentMajorVersionNumber";
		private const string OsCurrentMinorVersionNumberValueName = "CurrentMinorVersionNumber";
		private const string OsCurrentBuildValueName = "CurrentBuild";

		private const string DoNotDisableKeyFormat = @"SOFTWARE\Microsoft\Office\{0}\Outlook\Resiliency\DoNotDisableAddinList\";
		private const string DoNotDisableValueName = "Mitero.AddinModule";

		private const string WhatsNewVersionValueName = "WhatsNewVersion";

		private const string AttachmentConversionDialogShown = "AttachmentConversionDialogShown";

		/// <summary>
		/// Returns null when the value is missing in both views or on any error, so the callers
		/// here test the result with as casts or a null check.
		/// </summary>
		public static object GetRegistryValueObject6432(RegistryKey baseKey, string key, string valueName)
		{
			object ret = null;

			// try getting the key from the given base key.
			try
			{
				ret = GetRegObj(baseKey, key, valueName);

				// if the value was not found try from the 32bit registry.
				// this will catch any installations that were migrated to 64bit.
				if (ret == null)
				{
					// Only Registry.CurrentUser maps to the current-user hive; any other base key
					// falls back to the 32-bit local-machine view. The key path is the same in
					// both views.
					baseKey = RegistryKey.OpenBaseKey(baseKey == Registry.CurrentUser ? RegistryHive.CurrentUser : RegistryHive.LocalMachine, RegistryView.Registry32);
					ret = GetRegObj(baseKey, key, valueName);
				}
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Error(e, LogPrefix +" Error retrieving value from registry: " + valueName);
			}

			return ret;
		}

		public static void SetRegistryInt(RegistryKey baseKey, string keyName, string valueName, int value)
		{
			// Opening the empty subkey path gives a writable handle to the base key itself. Each
			// path segment is then created if absent and reopened writable, so for Software\A\B
			// three levels are walked before the DWORD is written.
			var rx = baseKey.OpenSubKey(String.Empty, true);
			var keys = keyName.Split('\\');

			// create needed keys
			foreach (var key in keys)
			{
				rx.CreateSubKey(key);
				rx = rx.OpenSubKey(key, true);
			}

			rx.SetValue(valueName, value, RegistryValueKind.DWord);
		}

		public static void SetRegistryString(RegistryKey baseKey, string keyName, string valueName, string value)
		{
			// Same walk as SetRegistryInt, ending in a string value.
			var rx = baseKey.OpenSubKey(String.Empty, true);
			var keys = keyName.Split('\\');

			// create needed keys
			foreach (var key in keys)
			{
				rx.CreateSubKey(key);
				rx = rx.OpenSubKey(key, true);
			}

			rx.SetValue(valueName, value, RegistryValueKind.String);
		}

		public static int? GetUploadTimeoutValueFromRegistry()
		{
			// Per-machine installs read from HKLM, all others from HKCU; a value stored as
			// anything but a DWORD yields null.
			return GetRegistryValueObject6432(ServiceLocator.Current.GetInstance<IRegistryService>().InstallContext == InstallContext.PerMachine ? Registry.LocalMachine : Registry.CurrentUser, SettingsKeyName, UploadTimeoutValueName) as int?;
		}

		public static int? GetChunkSizeValueFromRegistry()
		{
			return GetRegistryValueObject6432(ServiceLocator.Current.GetInstance<IRegistryService>().InstallContext == InstallContext.PerMachine ? Registry.LocalMachine : Registry.CurrentUser, SettingsKeyName, UploadChunkSizeValueName) as int?;
		}

		public static string GetOsVersion()
		{
			// Newer systems store major and minor as DWORDs; if either is missing, the older
			// CurrentVersion string is used, and "0" when that is missing too.
			var version = GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsVersionValueName) as string;
			var versionMajor = GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsCurrentMajorVersionNumberValueName) as int?;
			var versionMinor = GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsCurrentMinorVersionNumberValueName) as int?;
			var versionBuild = GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsCurrentBuildValueName) as string;

			if (versionMajor.HasValue && versionMinor.HasValue)
			{
				// Windows 11 checks
				if (versionMajor == 10 && versionMinor == 0)
				{
					int build;
					// With 10.0 and CurrentBuild "22100" the result is "11.0.22100"; with "19000"
					// or a non-numeric build it falls through to "10.0".
					if (int.TryParse(versionBuild, out build) && build >= 22000)
					{
						return $"11.0.{build}";
					}
				}
				return $"{versionMajor.Value}.{versionMinor.Value}";
			}
			return version ?? "0";
		}

		/// <summary>
		/// Gets the operating system build string.
		/// </summary>
		/// <returns>The operating system build string.</returns>
		/// <remarks>Example value: "19042"</remarks>
		public static string GetOsBuild()
		{
			return GetRegistryValueObject6432(Registry.LocalMachine, OsVersionKeyName, OsBuildValueName) as string;
		}

		/// <summary>
		/// Returns null when the key cannot be opened or the value is absent; a failed read or
		/// close is logged and does not stop the method.
		/// </summary>
		private static object GetRegObj(RegistryKey baseKey, string key, string valueName)
		{
			RegistryKey regKey = null;
			object ret = null;

			// try opening the key.
			try
			{
				regKey = baseKey.OpenSubKey(key);
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Error(e, LogPrefix +" Exception thrown opening registry key: " + key);
			}

			if (regKey == null)
				return null;

			// try getting the value.
			try
			{
				ret = regKey.GetValue(valueName);
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Error(e, LogPrefix +" Exception thrown getting registry value, key: " + key + ", value: " + valueName);
			}

			// close the key.
			try
			{
				regKey.Close();
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Error(e, LogPrefix +" Unable to close registry key: " + (regKey?.Name ?? "null"));
			}

			return ret;
		}

		public static RegistryKey GetSfolpRootKey(bool writable = false)
		{
			try
			{
				// Writable access creates the settings key if needed; read access returns null
				// when the key is absent. The caller disposes the returned key.
				return writable ? Registry.CurrentUser.CreateSubKey(SettingsKeyName, true) : Registry.CurrentUser.OpenSubKey(SettingsKeyName, writable);
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Error(e, LogPrefix +" Unable to open root key for " + (writable ? "write" : "read") + ".");
				return null;
			}
		}

		public static void RemoveAllStoredZoneCredentials()
		{
			// Deletes the Zones subtree under one base path if present; failures are logged per
			// path, so the second path is still tried.
			void RemoveCredentials(string baseKeyName)
			{
				try
				{
					using (var baseKey = Registry.CurrentUser.OpenSubKey(baseKeyName, true))
					{
						if (baseKey?.OpenSubKey(ZonesKeyName) != null)
						{
							baseKey.DeleteSubKeyTree(ZonesKeyName);
						}
					}
				}
				catch (Exception e)
				{
					LoggingHelper.LoggingService.Error(e, LogPrefix +" Exception thrown removing registry tree: " + baseKeyName + "\\" + ZonesKeyName);
				}
			}

			RemoveCredentials(@"Software\ShareFile");
			RemoveCredentials(@"Software\Obrotro\ShareFile");
		}

		public static void AddToDoNotDisableList()
		{
			try
			{
				using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
				{
					if (hkcu == null)
					{
						LoggingHelper.LoggingService.Debug(LogPrefix +" Unable to add OLP to DoNotDisableAddinList: Could not open HKCU base key.");
						return;
					}

					// Only the two listed versions are mapped; any other version leaves subfolder
					// null and the method returns without writing.
					string subfolder = null;
					if (VersionHelper.OutlookVersion == OutlookVersion.Outlook2016)
						subfolder = "16.0";
					else if (VersionHelper.OutlookVersion == OutlookVersion.Outlook2013)
						subfolder = "15.0";

					if (String.IsNullOrWhiteSpace(subfolder))
					{
						LoggingHelper.LoggingService.Debug(LogPrefix +" Unable to add OLP to DoNotDisableAddinList: Unsupported Office version.");
						return;
					}

					var path = string.Format(DoNotDisableKeyFormat, subfolder);
					using (var outlookRegKey = hkcu.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree))
					{
						if (outlookRegKey == null)
						{
							LoggingHelper.LoggingService.Debug(LogPrefix +" Unable to add OLP to DoNotDisableAddinList: Unable to create registry subkey: " + path);
							return;
						}

						// An existing value is left untouched, so repeated calls write at most
						// once.
						if (outlookRegKey.GetValue(DoNotDisableValueName) == null)
						{
							outlookRegKey.SetValue(DoNotDisableValueName, 4, RegistryValueKind.DWord);
							LoggingHelper.LoggingService.Info(LogPrefix +" Added OLP to DoNotDisableAddinList in registry.");
						}
					}
				}
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Debug(e, LogPrefix +" Unable to add OLP to DoNotDisableAddinList in registry.");
			}
		}

		public static void SetWhatsNewVersion(Version version)
		{
			try
			{
				using (var key = Registry.CurrentUser.CreateSubKey(SettingsKeyName))
				{
					// Stored as Version.ToString, so 2.5.1 becomes "2.5.1", which
					// GetWhatsNewVersion returns as a string.
					key.SetValue(WhatsNewVersionValueName, version.ToString());
				}
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Error(e, LogPrefix +" Unable to set what's new version value in registry.");
			}
		}

		public static string GetWhatsNewVersion()
		{
			try
			{
				using (var key = Registry.CurrentUser.OpenSubKey(SettingsKeyName))
				{
					return key.GetValue(WhatsNewVersionValueName) as string;
				}
			}
			catch (Exception e)
			{
				LoggingHelper.LoggingService.Error(e, LogPrefix +" Unable to get what's new version value from registry.");
				return null;
			}
		}

		public static bool CanDisplayAttachmentConversionDialog()
		{
			var value = GetRegistryValueObject6432(Registry.CurrentUser, SettingsKeyName, AttachmentConversionDialogShown);
			// Only a stored value of 1 suppresses the dialog; a missing value or 0 allows it.
			return value == null || (int)value != 1;
		}

		public static void SetAttachmentConversionDialogShown(bool shown)
		{
			// Writes 1 or 0 as a DWORD through SetRegistryInt, creating the settings path if
			// absent.
			SetRegistryInt(Registry.CurrentUser, SettingsKeyName, AttachmentConversionDialogShown, shown ? 1 : 0);
		}
		/// <summary>
		/// Moves values first, keeping each value's kind, then recurses into each subkey with both
		/// paths extended by its name, and finally deletes the source tree. A failure on one value
		/// or subkey is logged and the loop continues.
		/// </summary>
		public static void MoveRegistryEntries(RegistryKey regHive, string srcPath, string destPath)
		{
			using (var srcKey = regHive.OpenSubKey(srcPath, true))
			using (var destKey = regHive.CreateSubKey(destPath, true))
			{
				// move all values
				var values = srcKey.GetValueNames();
				foreach (var value in values)
				{
					try
					{
						destKey.SetValue(value, srcKey.GetValue(value), srcKey.GetValueKind(value));
						srcKey.DeleteValue(value);
					}
					catch (Exception e)
					{
						LoggingHelper.LoggingService.Error(e, $"Copying {value} registry entry failed");
					}
				}

				// call recursively to move all subkeys
				var subKeys = srcKey.GetSubKeyNames();
				foreach (var subKey in subKeys)
				{
					try
					{
						// Each recursive call deletes its own child source tree before the
						// parent's final delete runs.
						MoveRegistryEntries(regHive, $"{srcPath}\\{subKey}", $"{destPath}\\{subKey}");
					}
					catch (Exception e)
					{
						LoggingHelper.LoggingService.Error(e, $"Copying {subKey} subkey registry entry failed");
					}
				}

				// delete old subkey
				regHive.DeleteSubKeyTree(srcPath);
			}
		}
	}
}
