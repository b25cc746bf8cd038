/*
 * Builds the HTML banner for an encrypted-email message, and later swaps that banner in a reply
 * for decrypted content. CreateBanner fills a fixed template with several kinds of values:
 * localized labels, the HTML-encoded subject and sender, a localized expiration text and the
 * encoded share link. The culture and expiration come from info.Options, and the sender comes from
 * the settings provider resolved through the service locator. ReplaceBannerWithDecryptedContent
 * parses both documents with HtmlAgilityPack, wraps the decrypted body's inner HTML in a div, and
 * puts that div where the reply's first body table was. If anything fails during parsing or
 * replacement, it logs the error and returns the reply unchanged.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Net;

using ShareFile.Api.Client.Models;

using HtmlAgilityPack;


using Mitero.Extensions;
using Mitero.ShareInfo;
using Mitero.Services;
using Mitero.Helpers;

namespace Mitero.EncryptedEmail
{
    public static class EncryptedEmailBanner
    {
        /// <summary>
        /// Held for the whole of CreateBanner, so only one banner is built at a time across
        /// threads.
        /// </summary>
        private static readonly object EEBannerInsertionLock = new object();

        //Date format
        private const string ExpirationDateTimeFormat = "d";

        //Placeholders
        private const string TitlePlaceholder = "{TITLE_TEXT}";
        /// <summary>
        /// Each placeholder is matched literally by StringBuilder.Replace, so the text here must
        /// match the template exactly or the token is left visible in the output.
        /// </summary>
        private const string HeaderPlaceholder = "{HEADER_TEXT}";
        private const string SubjectLabelPlaceholder = "{SUBJECT_LABEL}";
        private const string SubjectValuePlaceholder = "{SUBJECT_VALUE}";
        private const string FromLabelPlaceholder = "{FROM_LABEL}";
        /// <summary>
        /// This token also appears inside the localized header resource, where it is substituted
        /// separately, in bold, before the header is inserted.
        /// </summary>
        private const string FromFullNameValuePlaceholder = "{FROM_FULL_NAME_VALUE}";
        private const string FromEmailValuePlaceholder = "{FROM_EMAIL_VALUE}";
        private const string ExpiresLabelPlaceholder = "{EXPIRES_LABEL}";
        private const string ExpiresValuePlaceholder = "{EXPIRES_VALUE}";
        private const string ButtonTextPlaceholder = "{BUTTON_TEXT}";
        private const string ButtonLinkUrlPlaceholder = "{BUTTON_LINK_URL}";
        private const string NewToShareFilePlaceholder = "{NEWTOSHAREFILE_TEXT}";
        private const string SecurityTextPlaceholder = "{SECURITY_TEXT}";

        /// <summary>
        /// Template Html for the banner switched to Light themed colors
        /// </summary>
        private const string BannerTemplateHtml = @"
<html>
<body>

<table width=""600"" style=""font-family:arial; border-spacing:0px; border-collapse:collapse; text-align:left;"" cellpadding=0 cellspacing=0>
    <tr>
        <td colspan=""3"" style=""font-size:4px; background-color:#4d4d4d; border-left:solid #4d4d4d 1px; border-right:solid #4d4d4d 1px; height:4px; mso-line-height-rule:exactly; line-height:4px;"">&nbsp</td>
    </tr>
    <tr>
        <td colspan=""3"" style=""font-size:13px; background-color:#e6e6e6; color:#0C0D0D; border-left:solid #E6E6E6 1px; border-right:solid #E6E6E6 1px; padding-left:9px; height:25px;"">{TITLE_TEXT}</td>
    </tr>
    <tr>
        <td colspan=""3"" style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-left:solid #E6E6E6 1px; border-right:solid #E6E6E6 1px; padding:11px 10px 25px 9px;"">{HEADER_TEXT}</td>
    </tr>

    <tr>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-left:solid #E6E6E6 1px; padding-left:9px; height:16.8px; white-space:nowrap; font-weight:bold;"">{SUBJECT_LABEL}</td>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-right:solid #E6E6E6 1px; padding-left:25px; height:16.8px; width:99%;"" colspan=""2"">{SUBJECT_VALUE}</td>
    </tr>

    <tr>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-left:solid #E6E6E6 1px; padding-left:9px; height:16.8px; white-space:nowrap; font-weight:bold;"">{FROM_LABEL}</td>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; padding-left:25px; height:16.8px; white-space:nowrap;"">{FROM_FULL_NAME_VALUE}</td>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-right:solid #E6E6E6 1px; padding-left:25px; height:16.8px; width:99%;"">{FROM_EMAIL_VALUE}</td>
    </tr>

    <tr>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-left:solid #E6E6E6 1px; padding-left:9px; height:16.8px; white-space:nowrap; font-weight:bold;"">{EXPIRES_LABEL}</td>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-right:solid #E6E6E6 1px; padding-left:25px; height:16.8px; width:99%;"" colspan=""2"">{EXPIRES_VALUE}</td>
    </tr>

    <tr>
        <td colspan=""3"" style=""padding:25px 10px 11px 9px; border-left:solid #E6E6E6 1px; border-right:solid #E6E6E6 1px;"">
            <table style=""font-family:arial; border-spacing:0px; border-collapse:collapse; border-style:none;"" cellpadding=0 cellspacing=0>
                <tr>
                    <td style=""font-size:13px; text-align:center; background-color:#665AF4; color:#ffffff; height:25px; padding-left:14px; padding-right:14px;"">
                        <a href=""{BUTTON_LINK_URL}"" style=""text-decoration:none; color:#ffffff; white-space:nowrap;""><strong style='font-weight:normal'>{BUTTON_TEXT}</strong></a>
                    </td>
                </tr>
            </table>
        </td>
    </tr>

    <tr>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; border-left:solid #E6E6E6 1px; border-right:solid #E6E6E6 1px; border-bottom:solid #e6e6e6 1px; padding-left:9px; padding-bottom:9px; width:99%;"" colspan=""3"">{NEWTOSHAREFILE_TEXT}</td>
    </tr>

    <tr>
        <td style=""font-size:13px; background-color:#ffffff; color:#4d4d4d; padding-left:9px; padding-top:15px; width:99%;"" colspan=""3"">{SECURITY_TEXT}</td>
    </tr>
</table>

</body>
</html>
";

        /// <summary>
        /// Returns the filled-in template as a complete HTML document. A null info throws
        /// ArgumentNullException before the lock is taken.
        /// </summary>
        public static string CreateBanner(string subject, SendShareInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Every value is resolved inside the lock, so the settings lookup and culture
            // resolution are serialized along with the string building.
            lock (EEBannerInsertionLock)
            {
                ISettingsProvider settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();

                CultureInfo culture = info.Options.ResolveBannerCulture();

                string username = settingsProvider.ShareFileSettings.User.Username;
                string fullName = settingsProvider.ShareFileSettings.User.FullName;

                // Resolved before building, so the template gets either a localized "never" text
                // or a culture-formatted short date.
                string expirationDateTime = GetLocalizedExpirationDate(info.Options.Expiration, culture);

                var bannerHtml = new StringBuilder();
                // StringBuilder.Replace replaces every occurrence, so a token that appeared twice
                // in the template would be filled twice.
                bannerHtml.Append(BannerTemplateHtml);
                // Localized resources are inserted without HTML encoding, so any markup they hold
                // is rendered as markup.
                bannerHtml.Replace(TitlePlaceholder, culture.GetLocalizedResource("EEBannerTitleText"));
                // The header's own full-name token is replaced first, with bold markup. If the
                // header were inserted with the token still in it, the replacement below would
                // fill it with the plain, unbolded name.
                var headerText = culture.GetLocalizedResource("EEBannerHeaderText").Replace(FromFullNameValuePlaceholder, $"<b>{WebUtility.HtmlEncode(fullName)}</b>");
                bannerHtml.Replace(HeaderPlaceholder, headerText);
                bannerHtml.Replace(SubjectLabelPlaceholder, culture.GetLocalizedResource("EEBannerSubjectLabelText"));
                // The subject and sender values are user data, so they are HTML-encoded; a subject
                // such as "A<B" becomes "A&lt;B".
                bannerHtml.Replace(SubjectValuePlaceholder, WebUtility.HtmlEncode(subject));
                bannerHtml.Replace(FromLabelPlaceholder, culture.GetLocalizedResource("EEBannerFromLabelText"));
                bannerHtml.Replace(FromFullNameValuePlaceholder, WebUtility.HtmlEncode(fullName));
                bannerHtml.Replace(FromEmailValuePlaceholder, WebUtility.HtmlEncode(username));
                bannerHtml.Replace(ExpiresLabelPlaceholder, culture.GetLocalizedResource("EEBannerExpiresLabelText"));
                // The expiration text is inserted without encoding, as produced by
                // GetLocalizedExpirationDate.
                bannerHtml.Replace(ExpiresValuePlaceholder, expirationDateTime);
                bannerHtml.Replace(ButtonTextPlaceholder, culture.GetLocalizedResource("EEBannerButtonText"));
                // The URL is HTML-encoded because it goes into an href attribute, for example "&"
                // becomes "&amp;".
                bannerHtml.Replace(ButtonLinkUrlPlaceholder, WebUtility.HtmlEncode(info.URL));
                bannerHtml.Replace(NewToShareFilePlaceholder, culture.GetLocalizedResource("EEBannerNewToShareFileText"));
                bannerHtml.Replace(SecurityTextPlaceholder, culture.GetLocalizedResource("EEBannerSecurityText"));

                return bannerHtml.ToString();
            }
        }

        /// <summary>
        /// Null arguments throw before the try block, so they reach the caller; every later failure
        /// is logged and the original reply text is returned.
        /// </summary>
        public static string ReplaceBannerWithDecryptedContent(string replyBody, string decryptedHtml)
        {
            if (replyBody == null)
            {
                throw new ArgumentNullException("replyBody");
            }
            if (decryptedHtml == null)
            {
                throw new ArgumentNullException("decryptedHtml");
            }
            try
            {
                // Extract body content from decrypted HTML using HtmlAgilityPack
                var decryptedDoc = new HtmlDocument
                {
                    OptionFixNestedTags = true
                };
                // OptionFixNestedTags asks the parser to repair improperly nested tags, so loosely
                // formed mail HTML still yields a usable tree.
                decryptedDoc.LoadHtml(decryptedHtml);
                // If the decrypted HTML has no body element, bodyNode is null, and the access
                // below throws into the catch, which returns replyBody.
                var bodyNode = decryptedDoc.DocumentNode.SelectSingleNode("//body");

                // Create a div containing the decrypted content
                var contentDiv = decryptedDoc.CreateElement("div");
                // Only the body's inner HTML is carried over, so the decrypted document's head and
                // its html and body wrappers are left out.
                contentDiv.InnerHtml = bodyNode.InnerHtml;

                // Load the reply body to find the banner table
                var replyDoc = new HtmlDocument
                {
                    OptionFixNestedTags = true
                };
                // The reply is parsed separately; only its first table below body is changed, and
                // the rest of the reply is kept.
                replyDoc.LoadHtml(replyBody);

                // Find the banner table and replace it with the decrypted content
                // The banner is wrapped in a table within the body
                var tableNode = replyDoc.DocumentNode.SelectSingleNode("//body//table");
                // ReplaceChild puts the div at the table's exact position among its siblings, so
                // surrounding reply text keeps its place. If no table exists, tableNode is null
                // and the catch fallback applies.
                tableNode.ParentNode.ReplaceChild(contentDiv, tableNode);

                // Serializes the whole modified reply document, not just the replaced part.
                return replyDoc.DocumentNode.WriteTo();
            }
            catch (Exception ex)
            {
                // The exception is logged, and then the reply body is returned exactly as given,
                // so the banner stays in place.
                LoggingHelper.LoggingService.Error(ex, "Error replacing banner in reply message");
                // Fallback
                return replyBody;
            }
        }

        /// <summary>
        /// Gets the expiration date string, checking if the expiration date is the max date value.
        /// </summary>
        /// <param name="expires">The expiration date to translate to a string.</param>
        /// <param name="culture">The culture to use for localization.</param>
        /// <returns>The expiration date has max date (Never) or the expiration date as a string.</returns>
        private static string GetLocalizedExpirationDate(DateTime expires, CultureInfo culture)
        {
            // IsMaxDate marks an expiration that does not end; for that value a localized word is
            // shown instead of a date.
            if (expires.IsMaxDate())
            {
                return culture.GetLocalizedResource("ExpirationNever");
            }

            // Any other value is formatted with the culture's short date pattern and carries no
            // time of day.
            return expires.ToString(ExpirationDateTimeFormat, culture);
        }
    }
}
