using System;
using Mitero.Auth;
using Mitero.Enums;
using Microsoft.Win32;

namespace Mitero.Services
{
    /// <summary>
    /// Reads and writes plugin values kept under the plugin's registry root key.
    /// </summary>
    public interface IRegistryService
    {
        SsoConfiguration SsoConfiguration { get; }

        InstallContext InstallContext { get; }

        bool IsVdaEnvironment { get; }

        int WebPopDialogCanceledCount { get; set; }

        bool CanDisplayAttachmentConversionDialog { get; set; }

        string OsVersion { get; }

        /// <summary>
        /// Gets the whats new version found in the registry
        /// </summary>
        string GetWhatsNewVersion();

        void SetWhatsNewVersion(Version version);

        /// <summary>
        /// Gets the root key for the SFOutlook plugin registry settings.
        /// </summary>
        RegistryKey GetSfolpRootKey(bool writable = false);

        /// <summary>
        /// Registry overrides. Null means the value is not set, so the caller's default applies.
        /// </summary>
        int? UploadTimeoutMs { get; }

        /// <summary>
        /// Gets the head upload chunk size in kb
        /// </summary>
        int? UploadChunkSizeKb { get; }

        void AddToDoNotDisableList();

        void RemoveAllStoredZoneCredentials();

        /// <summary>
        /// Gets/Sets the uuid used for subdomain device tracking
        /// </summary>
        string DeviceId { get; set; }

        bool CanDisplayShareLatestInfoDialog { get; set; }
    }
}
