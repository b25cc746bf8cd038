using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using HtmlAgilityPack;
using Microsoft.Office.Interop.Outlook;
using Mitero.Helpers;
using Mitero.Mail;

namespace Mitero.Banner {
    /// <summary>
    /// Shared banner work: text links built from a mask, and HTML banners found again by the id of
    /// their outer element.
    /// </summary>
    public static class BannerUtils {
        private const string Ellipsis = "...";

        /// <summary>
        /// A mask is "text #link text# text": the part between the two '#' marks becomes the link.
        /// In plain text the URL follows the link text in angle brackets. Returns null for a mask
        /// without exactly two '#' marks.
        /// </summary>
        public static string CreateStringFromMask(string mask, string url) {
            var parts = SplitMask(mask);
            if (parts == null) { return null; }

            return parts[0] + parts[1] + " <" + url + ">" + parts[2] + Environment.NewLine;
        }

        /// <summary>
        /// Puts the mask as an HTML line (the middle part an anchor to the URL) at the top of the
        /// body. The same encoding is matched by the send banner's text-link removal. False when
        /// the mask cannot be used or the body cannot be changed.
        /// </summary>
        public static bool TextInsert(MailItem item, OutlookWindowType windowType, string mask, string url) {
            var parts = SplitMask(mask);
            if (item == null || parts == null) { return false; }

            try {
                if (item.BodyFormat != OlBodyFormat.olFormatHTML) { item.BodyFormat = OlBodyFormat.olFormatHTML; }

                var link = "<p>" + HttpUtility.HtmlEncode(parts[0]) + "<a href=\"" + HttpUtility.HtmlAttributeEncode(url) + "\">" +
                           HttpUtility.HtmlEncode(parts[1]) + "</a>" + HttpUtility.HtmlEncode(parts[2]) + "</p>";
                item.SetMailBody(InsertBannerHtml(item.GetMailBody() ?? string.Empty, link));
                return true;
            }
            catch (System.Exception ex) {
                LoggingHelper.LoggingService.Error(ex, $"Error inserting text link ({windowType})");
                return false;
            }
        }

        /// <summary>
        /// Inserts the banner markup as the first content of the body element; a body without one
        /// gets the banner in front.
        /// </summary>
        public static string InsertBannerHtml(string htmlBody, string bannerHtml) {
            var doc = Load(htmlBody ?? string.Empty);
            var body = doc.DocumentNode.SelectSingleNode("//body");
            if (body == null) { return bannerHtml + htmlBody; }

            var first = body.FirstChild;
            foreach (var node in ParseFragment(bannerHtml)) {
                if (first == null) { body.AppendChild(node); }
                else { body.InsertBefore(node, first); }
            }

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Swaps the element with the given id for the new banner. The body is returned unchanged
        /// when no such element exists.
        /// </summary>
        public static string ReplaceBannerHtml(string htmlBody, string bannerHtml, string elementId) {
            var doc = Load(htmlBody ?? string.Empty);
            var old = FindById(doc, elementId);
            if (old == null) {
                LoggingHelper.LoggingService.Warn($"Banner {elementId} not found; body left unchanged.");
                return htmlBody;
            }

            foreach (var node in ParseFragment(bannerHtml)) {
                old.ParentNode.InsertBefore(node, old);
            }
            old.Remove();

            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Removes the element with the given id. The body is returned unchanged when no such
        /// element exists.
        /// </summary>
        public static string RemoveBannerHtml(string htmlBody, string elementId) {
            var doc = Load(htmlBody ?? string.Empty);
            var old = FindById(doc, elementId);
            if (old == null) { return htmlBody; }

            old.Remove();
            return doc.DocumentNode.OuterHtml;
        }

        /// <summary>
        /// Shortens a file name, keeping its extension, until it fits the width in pixels when
        /// drawn in the given font. Where text cannot be measured, the name is cut to
        /// maxCharsRawTruncation characters instead.
        /// </summary>
        public static string TruncateFileName(string fileName, string fontName, float fontSizePx, float maxWidthPx, int maxCharsRawTruncation) {
            if (string.IsNullOrEmpty(fileName)) { return fileName; }

            try {
                using (var bitmap = new Bitmap(1, 1))
                using (var graphics = Graphics.FromImage(bitmap))
                using (var font = new Font(fontName, fontSizePx, GraphicsUnit.Pixel)) {
                    Func<string, bool> fits = s => graphics.MeasureString(s, font).Width <= maxWidthPx;
                    if (fits(fileName)) { return fileName; }

                    var extension = Path.GetExtension(fileName);
                    var stem = fileName.Substring(0, fileName.Length - extension.Length);
                    for (var length = stem.Length - 1; length > 0; length--) {
                        var candidate = stem.Substring(0, length) + Ellipsis + extension;
                        if (fits(candidate)) { return candidate; }
                    }
                    return Ellipsis + extension;
                }
            }
            catch (System.Exception) {
                return TruncateRaw(fileName, maxCharsRawTruncation);
            }
        }

        private static string TruncateRaw(string fileName, int maxChars) {
            if (fileName.Length <= maxChars) { return fileName; }

            var extension = Path.GetExtension(fileName);
            var keep = maxChars - Ellipsis.Length - extension.Length;
            return keep > 0
                ? fileName.Substring(0, keep) + Ellipsis + extension
                : fileName.Substring(0, Math.Max(0, maxChars - Ellipsis.Length)) + Ellipsis;
        }

        private static string[] SplitMask(string mask) {
            var parts = mask?.Split('#');
            return parts != null && parts.Length == 3 ? parts : null;
        }

        private static HtmlDocument Load(string html) {
            var doc = new HtmlDocument { OptionFixNestedTags = true };
            doc.LoadHtml(html);
            return doc;
        }

        private static HtmlNode FindById(HtmlDocument doc, string elementId) =>
            string.IsNullOrEmpty(elementId)
                ? null
                : doc.DocumentNode.Descendants().FirstOrDefault(n => n.Id == elementId);

        private static HtmlNode[] ParseFragment(string html) {
            var fragment = Load(html ?? string.Empty);
            return fragment.DocumentNode.ChildNodes.ToArray();
        }
    }
}
