using System;
using Mitero.Helpers;
using Mitero.Services;

namespace Mitero.Banner {
    /// <summary>
    /// Banner customisation an administrator puts in the appSettings of the add-in's configuration
    /// file (keys CustomBannerHeaderText, CustomBannerFooterText, CustomBannerLinkText,
    /// CustomBannerLinkUrl, CustomBannerRemoveFooter). A missing key reads as null (false for
    /// RemoveFooter), so the built-in text is used.
    /// </summary>
    public static class CustomBannerHelper {
        public static string HeaderText => Read("CustomBannerHeaderText");

        /// <summary>
        /// Footer markup, inserted into the banner as it is.
        /// </summary>
        public static string FooterText => Read("CustomBannerFooterText");

        public static string LinkText => Read("CustomBannerLinkText");

        public static string LinkUrl => Read("CustomBannerLinkUrl");

        public static bool RemoveFooter => bool.TryParse(Read("CustomBannerRemoveFooter"), out var remove) && remove;

        private static string Read(string key) {
            try {
                return ServiceLocator.Current.GetInstance<IConfigurationService>().AppSettings?.Settings[key]?.Value;
            }
            catch (Exception ex) {
                LoggingHelper.LoggingService.Error(ex, $"Unable to read banner setting {key}");
                return null;
            }
        }
    }
}
