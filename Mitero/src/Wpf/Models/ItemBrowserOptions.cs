using Mitero.ShareInfo;
using Mitero.Wpf.ViewModels;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.Models
{
    /// <summary>
    /// Settings handed to the file browser through DisplayItemBrowserMessage.
    /// </summary>
    public class ItemBrowserOptions
    {
        public ItemBrowserUsage ItemBrowserUsage { get; set; }

        public string ZoneId { get; set; }

        public string Provider { get; set; }

        /// <summary>
        /// Set to FALSE by default
        /// </summary>
        public bool ViewOnly { get; set; }

        /// <summary>
        /// Defaults to false like every bool here except ShareLatestVersion.
        /// </summary>
        public bool ContentControlEnabled { get; set; }

        /// <summary>
        /// FALSE is default
        /// </summary>
        public bool IsEncrypted { get; set; }

        public ShareOptions ShareOptions { get; set; }

        public SendShareInfo SendShareInfo { get; set; }

        /// <summary>
        /// Default true
        /// </summary>
        public bool ShareLatestVersion { get; set; } = true;
    }
}
