/*
 * Builds, inserts, replaces and removes the HTML banner that lists shared files in an outgoing
 * Outlook mail, or a plain text link when the UseBanner setting is off. Insert and Remove read
 * that setting on each call. When it is on, they use CreateHtmlBanner with the BannerUtils insert,
 * replace and remove helpers. When it is off, they use TextInsert with the send mask, and a regex
 * built from that mask for removal. The share info's TempID in the mail body is taken as the sign
 * that a banner is already present. CreateDummyAttachmentHtmlContent reuses the same banner markup
 * inside a standalone redirecting page.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using Mitero.Extensions;
using Mitero.ShareInfo;
using Mitero.Services;
using Ioc = GalaSoft.MvvmLight.Ioc;
using Mitero.Mail;

namespace Mitero.Banner {
    using static Mitero.Helpers.LoggingHelper;

    public static class HtmlBannerSend {
        /// <summary>
        /// Pixel width limit passed to TruncateFileName, measured for calibri at size 16, together
        /// with the raw character cap below.
        /// </summary>
        private const float MaxFileNameStringWidthPx = 360.0f;
        private const int MaxFileNameCharsRawTruncation = 32;
        /// <summary>
        /// Default footer link target, used unless both a custom link text and a custom link URL
        /// are set.
        /// </summary>
        private const string ShareFileLinkUrl = "https://www.sharefile.com/?src=system-email-outlookplugin-new&utm_medium=system-email&utm_source=outlookplugin-new";
        /// <summary>
        /// Page for the dummy attachment: {0} is the URL that the meta refresh redirects to after 0
        /// seconds, and {1} is the banner markup shown as the page body.
        /// </summary>
        private const string DummyAttachmentHtmlFormat = "<html><head><meta http-equiv=\"Refresh\" content=\"0;url={0}\"/></head><body>{1}</body></html>";
        /// <summary>
        /// Empty Word-style paragraph placed above and below a newly inserted banner so blank lines
        /// surround it.
        /// </summary>
        private const string EmptyLineHtmlCode = "<p class=MsoNormal><o:p>&nbsp;</o:p></p>";
        /// <summary>
        /// Written as the id attribute of the outer banner table and also passed to
        /// ReplaceBannerHtml and RemoveBannerHtml, so the markup and those lookups share one value.
        /// </summary>
        public const string TableElementId = "sharefile-banner";

        public static void Insert(MailItem item, SendShareInfo info, OutlookWindowType windowType) {
            if (item == null) { throw new ArgumentNullException(nameof(item)); }
            if (info == null) { throw new ArgumentNullException(nameof(info)); }

            LoggingService.Info("Inserting html banner...");
            // A null body is treated as empty so the Contains check below cannot throw.
            var mailBody = item.GetMailBody() ?? string.Empty;
            LoggingService.Debug($"Mail body length {mailBody.Length}");
            var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();

            // The unboxing cast throws if the setting value is null or not a bool.
            if ((bool) settingsProvider.OutlookSettings.UseBanner.Value) {
                // A TempID already in the body means a banner was inserted before, so it is
                // rebuilt in place from the current info instead of a second banner being added.
                if (mailBody.Contains(info.TempID)) {
                    LoggingService.Debug($"Body contains TempID {info.TempID}");

                    LoggingService.Info("Replace existing banner...");
                    var newMailBody = BannerUtils.ReplaceBannerHtml(mailBody, CreateHtmlBanner(info), TableElementId);
                    item.SetMailBody(newMailBody);
                    return;
                }

                // With an empty file list nothing is inserted and the body stays as it was.
                if (info.Files.Any()) InsertNewBanner(item, info);
            }
            else {
                InsertTextLink(item, info, windowType);
            }
        }

        /// <summary>
        /// Unlike Insert, null arguments are ignored rather than thrown.
        /// </summary>
        public static void Remove(MailItem item, SendShareInfo info) {
            if (item == null || info == null) { return; }

            var mailBody = item.GetMailBody();
            // A blank body, or one without the TempID, is left untouched.
            if (string.IsNullOrWhiteSpace(mailBody) || !mailBody.Contains(info.TempID)) { return; }

            var bodyWithoutBanner = mailBody;
            var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();

            // The setting is read again here, so removal follows the mode in effect when Remove
            // runs, not necessarily the one used at insertion.
            if ((bool) settingsProvider.OutlookSettings.UseBanner.Value)
                bodyWithoutBanner = BannerUtils.RemoveBannerHtml(mailBody, TableElementId);
            else
                bodyWithoutBanner = RemoveTextLink(mailBody, info);

            item.SetMailBody(bodyWithoutBanner);
        }

        public static string CreateDummyAttachmentHtmlContent(SendShareInfo info) {
            // Every occurrence of TempID in the banner markup is replaced by info.URL before the
            // markup becomes the page body.
            var htmlBanner = CreateHtmlBanner(info).Replace(info.TempID, info.URL);
            return string.Format(DummyAttachmentHtmlFormat, info.URL, htmlBanner);
        }

        private static void InsertNewBanner(MailItem item, SendShareInfo info) {
            try {
                // The format is switched to HTML before the body is read, so the banner is merged
                // into an HTML body.
                if (item.BodyFormat != OlBodyFormat.olFormatHTML) { item.BodyFormat = OlBodyFormat.olFormatHTML; }
                
                var htmlBanner = "<div>" + EmptyLineHtmlCode + CreateHtmlBanner(info) + EmptyLineHtmlCode + "</div>";
                var htmlBody = item.GetMailBody() ?? string.Empty;

                item.SetMailBody(BannerUtils.InsertBannerHtml(htmlBody, htmlBanner));
            }
            catch (Exception ex) { LoggingService.Error(ex, "Error inserting HTML send banner"); }
        }

        /// <summary>
        /// Fills bannerTemplate with the header title, expiration text, a separator row and one row
        /// per file, the button URL and text, and the optional footer row, localized through the
        /// culture resolved from info.Options.
        /// </summary>
        private static string CreateHtmlBanner(SendShareInfo info) {
            var culture = info.Options.ResolveBannerCulture();
            var sb = new StringBuilder();

            // Separator row: two empty cells whose top borders draw a line across both columns
            // above the file list.
            sb.Append(
                "<tr>\r\n" +
                "                                <td style='border-top: 2px solid #0C0D0D; border-radius: 0.5px; padding-bottom: 15px; max-height: 0; line-height: 0'>&nbsp;</td>\r\n" +
                "                                <td style='border-top: 2px solid #0C0D0D; border-radius: 0.5px; padding-bottom: 15px; max-height: 0; line-height: 0'>&nbsp;</td>\r\n" +
                "                               </tr>");
                
            // Files are sorted by Name. Each row shows the truncated name, the full name as a
            // tooltip in the title attribute, and the size from PrettySize. Both names are
            // HTML-encoded, so characters such as < or & display as text.
            foreach (var file in info.Files.OrderBy(o => o.Name)) {
                var truncatedFileName = BannerUtils.TruncateFileName(
                    file.Name,
                    "calibri",
                    16,
                    MaxFileNameStringWidthPx,
                    MaxFileNameCharsRawTruncation);
                
                sb.Append(
                "<tr>\r\n" +
                "                                    <td style='text-align:left; padding:9px 0 7px 0; font-family:arial,calibri,helvetica,sans-serif; font-weight:normal; color:#0C0D0D; font-size:14px;' title='" + System.Web.HttpUtility.HtmlEncode(file.Name) + "'>" + System.Web.HttpUtility.HtmlEncode(truncatedFileName) + "</td>\r\n" +
                "                                    <td style='text-align:right; padding:9px 0px 7px 0; font-family:arial,calibri,helvetica,sans-serif; font-weight:normal; color:#767676; font-size:12px;'>" + file.PrettySize(1, culture) + "</td>\r\n" +
                "                                   </tr>");
            }

            var expiration = string.Empty;
            // When the expiration is the max date, the header's right cell stays empty; otherwise
            // it shows the localized Expires text.
            if (!info.Options.Expiration.IsMaxDate()) {
                // Weekday tokens are stripped from the culture's long date pattern; for example,
                // the en-US pattern "dddd, MMMM d, yyyy" becomes "MMMM d, yyyy". The three Replace
                // calls cover the weekday followed by a comma, followed by a space, or preceded by
                // a space.
                var defaultLongDatePattern = culture.DateTimeFormat.LongDatePattern.Replace("dddd, ", string.Empty).Replace("dddd ", string.Empty).Replace(" dddd", string.Empty);
                expiration = string.Format(culture.GetLocalizedResource("Expires"), info.Options.Expiration.ToString(defaultLongDatePattern, culture));
            }

            // A custom header text wins over the localized title whenever it is not null, even if
            // it is empty.
            var headerTitleText = CustomBannerHelper.HeaderText ?? culture.GetLocalizedResource("HtmlBannerTitleText");
            var footerTextMarkup = CustomBannerHelper.FooterText;
            var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            var footerText = string.Format(culture.GetLocalizedResource("HtmlBannerFooterText"), settingsProvider.ShareFileSettings.User.FullName);

            // Non-blank custom footer markup replaces the localized footer formatted with the
            // user's full name.
            if (!string.IsNullOrWhiteSpace(footerTextMarkup)) {
                footerText = footerTextMarkup;
            } else if (CustomBannerHelper.RemoveFooter) {
                footerText = string.Empty;
            }

            var extraLines = string.Empty;
            // The footer row is built only when RemoveFooter is false; otherwise {6} receives an
            // empty string and the banner has no footer row.
            if (!CustomBannerHelper.RemoveFooter) {
                var linkText = string.Empty;
                var linkUrl = ShareFileLinkUrl;
                
                // The custom link applies only when both its text and URL are non-blank; otherwise
                // the anchor points at ShareFileLinkUrl with empty text.
                if (!string.IsNullOrWhiteSpace(CustomBannerHelper.LinkText) && !string.IsNullOrWhiteSpace(CustomBannerHelper.LinkUrl)) {
                    linkText = CustomBannerHelper.LinkText;
                    linkUrl = CustomBannerHelper.LinkUrl;
                }
                
                extraLines = "<tr>\r\n" +
                             "                                    <td colspan=2 style='font-family:arial,calibri,helvetica,sans-serif; font-weight:normal; color:#0C0D0D; font-size:12px; padding:0px 20px 20px 20px;'>\r\n" +
                             "                                        " + footerText + " <a href='" + linkUrl + "' style='font-family:arial,calibri,helvetica,sans-serif; font-weight:normal; color:#0C0D0D; font-size:12px;'>" + linkText + "</a>\r\n" +
                             "                                    </td>\r\n" +
                             "                                 </tr>";
            }

            // Placeholders are {0} table id, {1} header title, {2} expiration, {3} separator and
            // file rows, {4} button URL, {5} button text and {6} footer row. No other literal
            // braces may appear, or string.Format throws a FormatException.
            const string bannerTemplate =
                "<table id='{0}' cellpadding='0' cellspacing='0' style='width: 520px; background: #f3f3f3; border-radius: 8px;'>\r\n" +
                "    <tbody>\r\n" +
                "      <tr>\r\n" +
                "        <td style='border-radius: 8px;'>\r\n" +
                "          <table style='border-radius: 8px;' width='520' cellpadding='0' cellspacing='0' border='0'>\r\n" +
                "            <tbody>\r\n" +
                "              <tr>\r\n" +
                "                <td>\r\n" +
                "                  <table style='width:100%; border: none;' cellpadding='0' cellspacing='0' >\r\n" +
                "                    <thead>\r\n" +
                "                      <tr>\r\n" +
                "                        <th style='border-left: none; text-align:left; padding:15px 20px 8px 20px; font-family:Arial Bold,calibri,helvetica,sans-serif; font-weight:bold; color:#0C0D0D; font-size:16px;'>{1}</th>\r\n" +
                "                        <th style='border-right: none; text-align:right; padding:15px 20px 8px 10px; font-family:arial,calibri,helvetica,sans-serif; font-weight:normal; color:#0C0D0D; font-size:12px;'>{2}</th>\r\n" +
                "                      </tr>\r\n" +
                "                    </thead>\r\n" +
                "                    <tbody>\r\n" +
                "                      <tr>\r\n" +
                "                        <td colspan=2 style='padding:0 20px 16px 20px;border-left: none;border-right: none;'>\r\n" +
                "                          <table style='width:100%;' cellpadding='0' cellspacing='0' border='0'>\r\n" +
                "                            {3}\r\n" +
                "                          </table>\r\n" +
                "                        </td>\r\n" +
                "                      </tr>\r\n" +
                "                    </tbody>\r\n" +
                "                    <tfoot>\r\n" +
                "                      <tr>\r\n" +
                "                        <td colspan=2 style='padding-left:20px; padding-bottom:24px;'>\r\n" +
                "                          <table cellpadding='0' cellspacing='0' border='0'>\r\n" +
                "                            <tr>\r\n" +
                "                              <td style='background:#665AF4; padding:9px 15px; border-radius:40px;'>\r\n" +
                "                                <center>\r\n" +
                "                                  <a href='{4}' style='text-align:center; color:#ffffff; text-decoration:none; font-family:PublicSans-SemiBold,arial,calibri,helvetica,sans-serif; font-weight:600; font-size:14px;'><strong style='font-weight:normal'>{5}</strong></a>\r\n" +
                "                                </center>\r\n" +
                "                              </td>\r\n" +
                "                            </tr>\r\n" +
                "                          </table>\r\n" +
                "                        </td>\r\n" +
                "                      </tr>\r\n" +
                "                      {6}\r\n" +
                "                    </tfoot>\r\n" +
                "                  </table>\r\n" +
                "                </td>\r\n" +
                "              </tr>\r\n" +
                "            </tbody>\r\n" +
                "          </table>\r\n" +
                "        </td>\r\n" +
                "      </tr>\r\n" +
                "  </tbody>\r\n" +
                "</table>\r\n";

            return string.Format(bannerTemplate, TableElementId, headerTitleText, expiration, sb.ToString(), info.URL, culture.GetLocalizedResource("HtmlBannerButtonText"), extraLines);
        }
        
        /// <summary>
        /// Forces HTML format, then skips the insert when the TempID is already in the body, so a
        /// second call adds no second link.
        /// </summary>
        private static void InsertTextLink(MailItem item, SendShareInfo info, OutlookWindowType windowType) {
            if (item.BodyFormat != OlBodyFormat.olFormatHTML) { item.BodyFormat = OlBodyFormat.olFormatHTML; }
            var body = item.GetMailBody() ?? string.Empty;
            
            if (body.Contains(info.TempID)) {
                LoggingService.Info("Send file text link not inserted. Link already present in message.");
                return;
            }

            // TextInsert receives the send mask and URL; a false result is only logged.
            if (!BannerUtils.TextInsert(item, windowType, info.GetSendMask(), info.URL)) LoggingService.Error("Unable to insert send file text link.");
        }

        /// <summary>
        /// Rebuilds the rendered link from the send mask and deletes it. The mask must contain
        /// exactly two '#' characters, which split it into the text before the link, the link text
        /// and the text after it. For example, "See #files# now" yields a pattern matching "See
        /// &lt;a ...&gt;files&lt;/a&gt; now". A mask with any other count of '#' returns the body
        /// unchanged.
        /// </summary>
        private static string RemoveTextLink(string body, SendShareInfo info) {
            var maskSplit = info.GetSendMask().Split(new char[] {'#'});
            if (maskSplit.Length != 3) { return body; }
            
            // Each part is HTML-encoded so it is compared with its encoded form in the HTML body;
            // it is then regex-escaped so its characters match literally.
            var textParts = new string[] { System.Web.HttpUtility.HtmlEncode(maskSplit[0]), System.Web.HttpUtility.HtmlEncode(maskSplit[1]), System.Web.HttpUtility.HtmlEncode(maskSplit[2]) };
            // <a[^<]*> accepts any opening anchor tag, whatever its attributes, as long as it
            // contains no '<'.
            var pattern = $"{Regex.Escape(textParts[0])}<a[^<]*>{Regex.Escape(textParts[1])}</a>{Regex.Escape(textParts[2])}";
            
            // Every match in the body is removed, not only the first.
            return Regex.Replace(body, pattern, string.Empty);
        }
    }
}
