/*
 * Declares per-account share settings, each wrapped in Setting, with Boxed around every non-string
 * type. A refresh from the ShareFile API and a save complete the interface. Several settings come
 * in pairs, one plain and one with an EE suffix. Access level and notification settings each come
 * in download, upload and encrypted email forms.
 */
using System.Threading.Tasks;
using Mitero.Wpf.Enumerations;
using ShareFile.Api.Client;

namespace Mitero.Settings
{
    public interface IOutlookAccountSettings
    {
        Setting<Boxed<ShareAccessLevel>> InfoForDownload { get; set; }
        Setting<Boxed<ShareAccessLevel>> InfoForUpload { get; set; }
        Setting<Boxed<ShareAccessLevel>> InfoForEncryptedEmail { get; set; }

        Setting<Boxed<bool>> NotifyOnDownload { get; set; }
        Setting<Boxed<bool>> NotifyOnUpload { get; set; }
        Setting<Boxed<bool>> NotifyOnEncryptedEmailRead { get; set; }
        Setting<Boxed<int>> MaxDownloads { get; set; }
        Setting<Boxed<int>> MaxDownloadsEE { get; set; }
        Setting<Boxed<Expiration>> LinkExpiration { get; set; }
        Setting<Boxed<Expiration>> LinkExpirationEE { get; set; }
        Setting<Boxed<Expiration>> RequestExpiration { get; set; }
        Setting<string> RequestMask { get; set; }
        Setting<string> SendMask { get; set; }
        Setting<Boxed<bool>> UseBanner { get; set; }
        Setting<string> BannerHTML { get; set; }
        Setting<Boxed<bool>> AutoConvert { get; set; }
        Setting<Boxed<int>> ConvertAboveMBs { get; set; }
        Setting<Boxed<bool>> AttachLinkToFiles { get; set; }
        Setting<Boxed<bool>> ShareLatestVersion { get; set; }

        Task RefreshFromApiAsync(IShareFileClient api);
        void Save();
    }
}
