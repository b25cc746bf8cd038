/*
 * Inserts a request-file link into an Outlook mail item by passing the request mask and link URL
 * to BannerUtils.TextInsert; null arguments throw, and a failed insert is only logged.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using static Mitero.Helpers.LoggingHelper;
using Mitero.ShareInfo;

namespace Mitero.Banner {
    public static class HtmlBannerRequest {
        public static void Insert(MailItem item, RequestShareInfo info, OutlookWindowType windowType) {
            if (item == null) { throw new ArgumentNullException(nameof(item)); }
            if (info == null) { throw new ArgumentNullException(nameof(info)); }
            if (!BannerUtils.TextInsert(item, windowType, info.GetRequestMask(), info.URL))
                LoggingService.Error("Unable to insert request file link banner.");
        }
    }
}
