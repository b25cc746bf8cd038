/*
 * Builds, inserts, replaces and removes the HTML banner for a review workflow on a single file in
 * an Outlook mail. Insert and Remove take the workflow's TempID in the body as the sign that a
 * banner exists. The workflow's BannerId serves as the table id that CreateHtmlBanner writes and
 * that the BannerUtils replace and remove helpers receive. No UseBanner setting is read; Insert
 * chooses between replacing and inserting based only on the file and the TempID. The header names
 * the current user and whether feedback or approval is requested, and the single file row carries
 * the due date.
 */
using System;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using Mitero.Extensions;
using Mitero.Mail;
using Mitero.ShareInfo;
using Mitero.Services;
using Ioc = GalaSoft.MvvmLight.Ioc;
using System.Diagnostics;
using System.Linq;

namespace Mitero.Banner {
    using static Mitero.Helpers.LoggingHelper;

    public static class HtmlBannerWorkflow {
        /// <summary>
        /// Same limits as the send banner: pixel width and raw character cap passed to
        /// TruncateFileName for calibri at size 16.
        /// </summary>
        private const float MaxFileNameStringWidthPx = 360.0f;
        private const int MaxFileNameCharsRawTruncation = 32;
        private const string ShareFileLinkUrl = "https://www.sharefile.com/?src=system-email-outlookplugin-new&utm_medium=system-email&utm_source=outlookplugin-new";
        /// <summary>
        /// Empty Word-style paragraph placed above and below a new banner.
        /// </summary>
        private const string EmptyLineHtmlCode = "<p class=MsoNormal><o:p>&nbsp;</o:p></p>";

        /// <summary>
        /// A null File makes Insert do nothing at all, whether or not a banner is already in the
        /// body.
        /// </summary>
        public static void Insert(MailItem item, WorkflowInfo info) {
            if (item == null) { throw new ArgumentNullException(nameof(item)); }
            if (info == null) { throw new ArgumentNullException(nameof(info)); }

            LoggingService.Info("Inserting html banner...");
            var mailBody = item.GetMailBody() ?? string.Empty;
            LoggingService.Debug($"Mail body length {mailBody.Length}");
            
            // An existing banner, detected by its TempID, is rebuilt in place under info.BannerId
            // instead of a second one being added.
            if (info.File != null && mailBody.Contains(info.TempID)) {
                LoggingService.Debug($"Workflow body contains TempID {info.TempID}");
                
                LoggingService.Info("Replace existing banner...");
                var newMailBody = BannerUtils.ReplaceBannerHtml(mailBody, CreateHtmlBanner(info), info.BannerId);
                item.SetMailBody(newMailBody);
                return;
            }

            if (info.File != null) InsertNewBanner(item, info);
        }

        /// <summary>
        /// Null arguments, a blank body, or a body without the TempID leave the mail untouched;
        /// otherwise the table with id BannerId is passed to RemoveBannerHtml.
        /// </summary>
        public static void Remove(MailItem item, WorkflowInfo info) {
            if (item == null || info == null) { return; }

            var mailBody = item.GetMailBody();
            if (string.IsNullOrWhiteSpace(mailBody) || !mailBody.Contains(info.TempID)) { return; }

            var bodyWithoutBanner = BannerUtils.RemoveBannerHtml(mailBody, info.BannerId);
            item.SetMailBody(bodyWithoutBanner);
        }

        private static void InsertNewBanner(MailItem item, WorkflowInfo info) {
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
        /// Fills bannerTemplate with the banner id, a header naming the user and workflow kind, a
        /// separator row and one file row, the button URL and text, and the optional footer row.
        /// info.File.Name is read without a null check; Insert calls this only when File is set.
        /// </summary>
        private static string CreateHtmlBanner(WorkflowInfo info) {
            var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            var culture = info.Options.ResolveBannerCulture();
            var sb = new StringBuilder();

            var truncatedFileName = BannerUtils.TruncateFileName(
                    info.File.Name,
                    "calibri",
                    16,
                    MaxFileNameStringWidthPx,
                    MaxFileNameCharsRawTruncation);
                
            // Without a due date, the right cell of the file row stays empty. ToShortDateString
            // formats with the current thread culture, not the resolved banner culture.
            var dueDateString = info.WorkflowOptions.Due.HasValue
                ? string.Format(culture.GetLocalizedResource("Workflows_HtmlBannerDueDate"),
                    info.WorkflowOptions.Due.GetValueOrDefault().ToShortDateString())
                : string.Empty;
                
            // Separator row: two empty cells whose top borders draw a line above the file row.
            sb.Append(
                "<tr>\r\n" +
                "                                <td style='border-top: 2px solid #0C0D0D; border-radius: 0.5px; padding-bottom: 15px; max-height: 0; line-height: 0'>&nbsp;</td>\r\n" +
                "                                <td style='border-top: 2px solid #0C0D0D; border-radius: 0.5px; padding-bottom: 15px; max-height: 0; line-height: 0'>&nbsp;</td>\r\n" +
                "                               </tr>");
                
            // The full name goes into the title attribute as a tooltip and the truncated name into
            // the cell, both HTML-encoded.
            sb.Append(
                "<tr>\r\n" +
                "                                <td style='text-align:left; " +
                "padding:9px 0 7px 0; " +
                "font-family:arial,calibri,helvetica,sans-serif; " +
                "font-weight:normal; " +
                "color:#0C0D0D; " +
                "font-size:14px;' title='" + System.Web.HttpUtility.HtmlEncode(info.File.Name) + "'>" + System.Web.HttpUtility.HtmlEncode(truncatedFileName) + "</td>\r\n" +
                "                                <td style='text-align:right; " +
                "padding:9px 0px 7px 0; " +
                "font-family:arial,calibri,helvetica,sans-serif; " +
                "font-weight:normal; " +
                "color:#767676; " +
                "font-size:12px;'>" + dueDateString + "</td>\r\n" + 
                "                               </tr>");
                
            // Feedback selects the feedback text; every other workflow type gets the approval
            // text.
            var workflowText = info.WorkflowOptions.WorkflowType == ShareFile.Api.Client.Models.WorkflowType.Feedback
                ? culture.GetLocalizedResource("Workflows_HtmlBannerFeedback")
                : culture.GetLocalizedResource("Workflows_HtmlBannerApproval");
                
            // The title resource is formatted with the user's full name as {0} and the workflow
            // text as {1}.
            var headerText = string.Format(culture.GetLocalizedResource("Workflows_HtmlBannerTitle"),
                settingsProvider.ShareFileSettings.User.FullName,
                workflowText);

            var footerTextMarkup = CustomBannerHelper.FooterText;
            
            var footerText = string.Format(culture.GetLocalizedResource("HtmlBannerFooterText"),
                settingsProvider.ShareFileSettings.User.FullName);

            // Non-blank custom footer markup replaces the localized footer formatted with the
            // user's full name.
            if (!string.IsNullOrWhiteSpace(footerTextMarkup)) {
                footerText = footerTextMarkup;
            } else if (CustomBannerHelper.RemoveFooter) {
                footerText = string.Empty;
            }

            var extraLines = string.Empty;
            // The footer row exists only when RemoveFooter is false; otherwise {5} receives an
            // empty string.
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
                             "                                      " + footerText + " <a href='" + linkUrl + "' style='font-family:arial,calibri,helvetica,sans-serif; font-weight:normal; color:#0C0D0D; font-size:12px;'>" + linkText + "</a>\r\n" +
                             "                                    </td>\r\n" +
                             "                                 </tr>";
            }

            // Placeholders are {0} BannerId, {1} header, {2} separator and file row, {3} button
            // URL, {4} button text and {5} footer row. The header row has a single cell, where the
            // send banner has a second one for expiration. No other literal braces may appear, or
            // string.Format throws.
            const string bannerTemplate =
                "<table id='{0}' cellpadding='0' cellspacing='0' style='width: 520px; background: #F3F3F3; border-radius: 8px;'>\r\n" +
                "    <tbody>\r\n" +
                "      <tr>\r\n" +
                "        <td style='border-radius: 8px'>\r\n" +
                "          <table style='width: 520px; border-radius: 8px;' cellpadding='0' cellspacing='0' border='0'>\r\n" +
                "            <tbody>\r\n" +
                "              <tr>\r\n" +
                "                <td>\r\n" +
                "                  <table style='width:100%; border: none;' cellpadding='0' cellspacing='0'>\r\n" +
                "                    <thead>\r\n" +
                "                      <tr>\r\n" +
                "                        <th style='border-left: none; text-align:left; padding:15px 20px 8px 20px; font-family:Arial Bold,calibri,helvetica,sans-serif; font-weight:bold; color:#0C0D0D; font-size:16px;'>{1}</th>\r\n" +
                "                      </tr>\r\n" +
                "                    </thead>\r\n" +
                "                    <tbody>\r\n" +
                "                      <tr>\r\n" +
                "                        <td colspan=2 style='padding:0 20px 16px 20px; border-left: none; border-right: none;'>\r\n" +
                "                          <table style='width:100%;' cellpadding='0' cellspacing='0' border='0'>\r\n" +
                "                            {2}\r\n" +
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
                "                                  <a href='{3}' style='text-align:center; color:#FFFFFF; text-decoration:none; font-family:PublicSans-SemiBold,arial,calibri,helvetica,sans-serif; font-weight:600; font-size:14px;'><strong style='font-weight:normal'>{4}</strong></a>\r\n" +
                "                                </center>\r\n" +
                "                              </td>\r\n" +
                "                            </tr>\r\n" +
                "                          </table>\r\n" +
                "                        </td>\r\n" +
                "                      </tr>\r\n" +
                "                      {5}\r\n" +
                "                    </tfoot>\r\n" +
                "                  </table>\r\n" +
                "                </td>\r\n" +
                "              </tr>\r\n" +
                "            </tbody>\r\n" +
                "          </table>\r\n" +
                "        </td>\r\n" +
                "      </tr>    \r\n" +
                "  </tbody>\r\n" +
                "</table>\r\n";
            
            return string.Format(bannerTemplate, info.BannerId, headerText, sb.ToString(), info.URL, culture.GetLocalizedResource("HtmlBannerButtonText"), extraLines);
        }
    }
}
