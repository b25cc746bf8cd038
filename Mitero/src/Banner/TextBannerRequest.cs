/*
 * Prepends a plain text request link to an Outlook mail body. The text comes from
 * BannerUtils.CreateStringFromMask with the request mask and URL. A TempID already in the body
 * skips the insert, and a null result from the mask formatting is logged with the body left
 * unchanged.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using static Mitero.Helpers.LoggingHelper;
using Mitero.ShareInfo;
using Mitero.Mail;

namespace Mitero.Banner {
    public static class TextBannerRequest {
        public static void Insert(MailItem item, RequestShareInfo info) {
            if (item == null) { throw new ArgumentNullException(nameof(item)); }
            if (info == null) { throw new ArgumentNullException(nameof(info)); }

            LoggingService.Info("Inserting plain text banner...");
            var body = item.GetMailBody() ?? string.Empty;

            if (body.Contains(info.TempID)) {
                LoggingService.Info("Request text banner not inserted. Link already present in message.");
                return;
            }

            var bannerString = BannerUtils.CreateStringFromMask(info.GetRequestMask(), info.URL);
            if (bannerString == null) {
                LoggingService.Error("Request text banner not inserted. Unable to format the mask string.");
                return;
            }

            // The banner goes directly before the existing body, with nothing added between them.
            item.SetMailBody(bannerString + body);
        }
    }
}
