/*
 * Reads and writes this add-in's registry settings under HKLM and HKCU. SSO configuration, install
 * context, VDA detection, OS version and the upload timeout and chunk size are each computed once,
 * on first access, by a Lazy, then cached for the instance's lifetime. Device id, the web-pop
 * cancel count and the dialog flags are read or written on every property access, with no caching.
 * Most readers catch exceptions, log them and return a default value, so callers never see
 * registry failures from them. Several members only forward to RegistryHelper.
 */
namespace Mitero.Services;

using Mitero.Auth;
using Mitero.Enums;
using Mitero.Helpers;
using Microsoft.Win32;
using System;
using System.Security.AccessControl;

/// <summary>
/// Sfolp registry service.
/// </summary>
public class RegistryService : IRegistryService
{
    // Constants
    private const string LogPrefix = "[RegistryService]";
    /// <summary>
    /// Both SSO paths are searched under HKLM and then under HKCU, so up to four keys can be read,
    /// in that order.
    /// </summary>
    private const string SsoKeyName = @"Software\ShareFile\SSO";
    private const string LegacySsoKeyName = @"Software\Obrotro\ShareFile\SSO";
    /// <summary>
    /// The presence of the SFOLP value under this key decides whether the install is treated as
    /// per-user or per-machine.
    /// </summary>
    private const string InstallLocationKeyName = @"SOFTWARE\ShareFile\InstalledProducts";
    private const string InstallLocationValueName = @"SFOLP";
    private const string VdaVersionKey = @"SOFTWARE\Obrotro\Versions\Obrotro Virtual Desktop Agent";
    private const string WebPopDialogCanceledCountValueName = @"WebPopDialogCanceledCount";
    private const string DeviceIdValueName = @"DeviceId";
    private const string ShareLatestInfoDialogShown = @"ShareLatestInfoDialogShown";
    /// <summary>
    /// HKCU key holding the device id and the share-latest dialog flag; the setters create it if it
    /// is missing.
    /// </summary>
    private const string RegKeyMitero = @"Software\ShareFile\ShareFile For Outlook";

    // Dependencies
    private readonly ILoggingService loggingService;

    // Lazy-loaded properties
    private readonly System.Lazy<string> lazyOsVersion = new(() => RegistryHelper.GetOsVersion());
    /// <summary>
    /// Assigned in the constructor rather than inline because its factory is an instance method,
    /// which a field initializer cannot reference.
    /// </summary>
    private readonly System.Lazy<SsoConfiguration> lazySsoConfiguration;
    private readonly System.Lazy<InstallContext> lazyInstallContext;

    private readonly System.Lazy<bool> lazyIsVdaEnvironment;
    /// <summary>
    /// Read once; a registry change made after the first access is not seen until a new service
    /// instance is created.
    /// </summary>
    private readonly System.Lazy<int?> lazyUploadTimeoutMs = new(RegistryHelper.GetUploadTimeoutValueFromRegistry);
    private readonly System.Lazy<int?> lazyUploadChunkSizeKb = new(RegistryHelper.GetChunkSizeValueFromRegistry);

    // Public properties
    /// <inheritdoc/>
    public SsoConfiguration SsoConfiguration => lazySsoConfiguration.Value;

    /// <inheritdoc/>
    public InstallContext InstallContext => lazyInstallContext.Value;

    /// <inheritdoc/>
    public bool IsVdaEnvironment => lazyIsVdaEnvironment.Value;

    /// <inheritdoc/>
    public string OsVersion => lazyOsVersion.Value;

    /// <inheritdoc/>
    public int? UploadTimeoutMs => lazyUploadTimeoutMs.Value;

    /// <inheritdoc/>
    public int? UploadChunkSizeKb => lazyUploadChunkSizeKb.Value;

    /// <inheritdoc/>
    public string DeviceId
    {
        // Not cached: each get opens the HKCU key again, so external changes show up at once.
        get => GetDeviceId();
        set => SetDeviceId(value);
    }

    /// <inheritdoc/>
    public int WebPopDialogCanceledCount
    {
        get => GetWebPopDialogCanceledCount();
        set => SetWebPopDialogCanceledCount(value);
    }

    /// <inheritdoc/>
    public bool CanDisplayAttachmentConversionDialog
    {
        get => RegistryHelper.CanDisplayAttachmentConversionDialog();
        set => RegistryHelper.SetAttachmentConversionDialogShown(value);
    }

    public bool CanDisplayShareLatestInfoDialog
    {
        get => GetDisplayShareLatestInfoDialog();
        set => SetDisplayShareLatestInfoDialog(value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RegistryService"/> class.
    /// </summary>
    /// <param name="loggingService">Logging service.</param>
    public RegistryService(ILoggingService loggingService)
    {
        this.loggingService = loggingService;

        // The default Lazy mode is thread-safe, so concurrent first accesses run
        // GetSsoConfiguration only once.
        lazySsoConfiguration = new System.Lazy<SsoConfiguration>(GetSsoConfiguration);
        lazyInstallContext = new System.Lazy<InstallContext>(GetInstallContext);

        lazyIsVdaEnvironment = new System.Lazy<bool>(VerifyIfVdaEnvironment);
    }

    /// <summary>
    /// Gets Single Sign On configuration from registry.
    /// Tries both Obrotro and ShareFile registry paths, with Obrotro taking precedence.
    /// </summary>
    /// <returns>SSO configuration.</returns>
    private SsoConfiguration GetSsoConfiguration()
    {
        // Fields stay null when none of the four keys exists.
        var configuration = new SsoConfiguration();

        try
        {
            // First check HKLM, then HKCU
            foreach (RegistryKey rootKey in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                // Try both registry paths, ShareFile first.
                foreach (var keyPath in new[] { SsoKeyName, LegacySsoKeyName })
                {
                    using (var key = rootKey.OpenSubKey(keyPath))
                    {
                        if (key != null)
                        {
                            // Every key found overwrites these two fields, even with null, so the
                            // last key found wins. For example, HKLM holds subdomain "a" and HKCU
                            // has the key but no subdomain: the result is null.
                            configuration.Subdomain = key.GetValue("subdomain") as string;
                            configuration.SamlProvider = key.GetValue("samlprovider") as string;

                            // Unlike subdomain, a control plane is only overwritten when the value
                            // is non-blank, so an earlier key's value survives a later blank one.
                            var apiCp = key.GetValue("apicp") as string;
                            var appCp = key.GetValue("appcp") as string;

                            ShareFileControlPlane apiControlPlane = null;
                            ShareFileControlPlane appControlPlane = null;

                            // A valid control plane takes precedence over a non-valid control plane
                            if (!string.IsNullOrWhiteSpace(apiCp))
                            {
                                configuration.ApiCP = apiCp;
                                // If this lookup throws, the outer catch logs it and the
                                // configuration built so far is returned.
                                apiControlPlane = ShareFileControlPlanes.Values[apiCp];
                            }

                            if (!string.IsNullOrWhiteSpace(appCp))
                            {
                                configuration.AppCP = appCp;
                                appControlPlane = ShareFileControlPlanes.Values[appCp];
                            }

                            // Log a warning if the control planes are different
                            if (apiControlPlane != null && appControlPlane != null && apiControlPlane != appControlPlane)
                            {
                                this.loggingService.Warn($"{LogPrefix} Control plane mismatch detected: {apiCp} != {appCp}");
                            }

                            // Make sure we always have a valid control plane by using the control plane that we have
                            // Some valid control planes won't have the API or APP CPs (ex StorageCenter)
                            if (configuration.ApiCP == null && appControlPlane != null)
                            {
                                configuration.ApiCP = appControlPlane.ApiCP;
                            }

                            if (configuration.AppCP == null && apiControlPlane != null)
                            {
                                configuration.AppCP = apiControlPlane.AppCP;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            this.loggingService.Error(ex, $"{LogPrefix} Error loading SSO configuration from registry.");
        }

        // Also reached after an exception, returning whatever fields were set before it.
        return configuration;
    }

    /// <summary>
    /// Gets the install context from where the install location is registered, per user first.
    /// </summary>
    /// <returns>The install context.</returns>
    private InstallContext GetInstallContext()
    {
        // The HKCU check comes first, so a per-user registration wins when both hives have the
        // value.
        if (RegistryHelper.GetRegistryValueObject6432(Registry.CurrentUser, InstallLocationKeyName, InstallLocationValueName) != null)
        {
            return InstallContext.PerUser;
        }

        if (RegistryHelper.GetRegistryValueObject6432(Registry.LocalMachine, InstallLocationKeyName, InstallLocationValueName) != null)
        {
            return InstallContext.PerMachine;
        }

        // With no registration in either hive, the context still defaults to per-user.
        return InstallContext.PerUser;
    }

    /// <summary>
    /// Gets a value indicating whether the VDA is present in the machine.
    /// </summary>
    private bool VerifyIfVdaEnvironment()
    {
        try
        {
            // Check if the registry 32-bit contains the key "SOFTWARE\Obrotro\Versions\Obrotro Virtual Desktop Agent".
            using (var baseKeyRegistry32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = baseKeyRegistry32.OpenSubKey(VdaVersionKey, RegistryRights.ExecuteKey))
            {
                // The 32-bit view is checked first and the key is opened read-only; finding it
                // there ends the search.
                if (key != null)
                {
                    return true;
                }
            }

            // Check if the registry 64-bit contains the key "SOFTWARE\Obrotro\Versions\Obrotro Virtual Desktop Agent".
            using (var baseKeyRegistry64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = baseKeyRegistry64.OpenSubKey(VdaVersionKey, RegistryRights.ExecuteKey))
            {
                // Only the key's existence matters; none of its values is read.
                return key != null;
            }
        }
        catch (Exception e)
        {
            LoggingHelper.LoggingService.Error(e, $"{LogPrefix} Error loading {VdaVersionKey} registry key");
            // Any registry error counts as "not VDA", and this false is what the Lazy caches.
            return false;
        }
    }

    private int GetWebPopDialogCanceledCount()
    {
        using (var key = RegistryHelper.GetSfolpRootKey())
        {
            try
            {
                // A missing key, a missing value or a value that is not a DWORD (for which `as
                // int?` yields null) all give 0.
                return key?.GetValue(WebPopDialogCanceledCountValueName) as int? ?? 0;
            }
            catch (Exception ex)
            {
                this.loggingService.Error(ex, $"{LogPrefix} Unable to get registry value {key?.Name}\\{WebPopDialogCanceledCountValueName}");
                return 0;
            }
        }
    }

    private void SetWebPopDialogCanceledCount(int count)
    {
        using (var key = RegistryHelper.GetSfolpRootKey(true))
        {
            try
            {
                // Stored as DWORD. Any failure, including a null key, is logged and the write is
                // dropped.
                key.SetValue(WebPopDialogCanceledCountValueName, count, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                this.loggingService.Error(ex, $"{LogPrefix} Unable to set registry value {key?.Name}\\{WebPopDialogCanceledCountValueName}");
            }
        }
    }

    /// <summary>
    /// These members forward to RegistryHelper and add no logging or exception handling of their
    /// own.
    /// </summary>
    public void AddToDoNotDisableList()
    {
        RegistryHelper.AddToDoNotDisableList();
    }

    public void RemoveAllStoredZoneCredentials()
    {
        RegistryHelper.RemoveAllStoredZoneCredentials();
    }

    public string GetWhatsNewVersion()
    {
        return RegistryHelper.GetWhatsNewVersion();
    }

    public void SetWhatsNewVersion(System.Version version)
    {
        RegistryHelper.SetWhatsNewVersion(version);
    }

    /// <summary>
    /// Retrieves the root key for the SFOLP from the Registry.
    /// </summary>
    /// <param name="writable"><c>true</c> if the key should be opened with write permissions.</param>
    /// <returns>The SFOLP root registry key.</returns>
    public RegistryKey GetSfolpRootKey(bool writable = false)
    {
        return RegistryHelper.GetSfolpRootKey(writable);
    }

    private void SetDeviceId(string deviceId)
    {
        try
        {
            // CreateSubKey opens the key writable, or creates it first, so the first write makes
            // the key exist.
            using (var key = Registry.CurrentUser.CreateSubKey(RegKeyMitero, true))
            {
                // A null deviceId makes SetValue throw ArgumentNullException, which the catch
                // below logs.
                key.SetValue(DeviceIdValueName, deviceId);
            }
        }
        catch (Exception ex)
        {
            this.loggingService.Error(ex, $"{LogPrefix} Unable to set device id value in registry.");
        }
    }

    private string GetDeviceId()
    {
        try
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegKeyMitero))
            {
                // Null when the key or value is missing or the value is not a string.
                return key?.GetValue(DeviceIdValueName) as string;
            }
        }
        catch (Exception ex)
        {
            this.loggingService.Error(ex, $"{LogPrefix} Unable to get device id value from registry.");
            return null;
        }
    }

    private void SetDisplayShareLatestInfoDialog(bool shown)
    {
        try
        {
            using (var key = Registry.CurrentUser.CreateSubKey(RegKeyMitero, true))
            {
                // The flag is stored as DWORD 1 or 0.
                key.SetValue(ShareLatestInfoDialogShown, shown ? 1 : 0, RegistryValueKind.DWord);
            }
        }
        catch (Exception ex)
        {
            this.loggingService.Error(ex, $"{LogPrefix} Unable to set ShareLatestInfoDialogShown value in registry.");
        }
    }

    private bool GetDisplayShareLatestInfoDialog()
    {
        try
        {
            using (var key = Registry.CurrentUser.OpenSubKey(RegKeyMitero))
            {
                var val = key?.GetValue(ShareLatestInfoDialogShown);
                // Only a stored 1 returns false; a missing value or 0 returns true. A non-integer
                // value makes the cast throw, and the catch then returns true.
                return val == null || (int)val != 1;
            }
        }
        catch (Exception ex)
        {
            this.loggingService.Error(ex, $"{LogPrefix} Unable to get ShareLatestInfoDialogShown value from registry.");
            return true;
        }
    }
}
