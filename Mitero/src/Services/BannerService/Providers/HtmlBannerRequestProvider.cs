using System.Text.RegularExpressions;
using System.Web;
using Mitero.Banner;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Mail;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Mitero.Services.BannerService.Providers;

/// <summary>
/// Banner provider for request shares in Word-edited messages. RequestShareInfo is null if
/// ShareInfo is another type.
/// </summary>
public class HtmlBannerRequestProvider : BannerProviderBase
{
    private RequestShareInfo? RequestShareInfo => ShareInfo as RequestShareInfo;

    public HtmlBannerRequestProvider(ShareInfoBase shareInfo, Document document)
        : base(shareInfo, document)
    {
    }

    /// <summary>
    /// The notice is a text link built from the request mask; a body that already holds the
    /// request's link gets it rebuilt instead of a second one.
    /// </summary>
    public override void InsertBanner()
    {
        var mailItem = GetActiveMailItem(out var windowType);
        try
        {
            if ((mailItem.GetMailBody() ?? string.Empty).Contains(RequestShareInfo!.URL))
            {
                mailItem.SetMailBody(RemoveLink(mailItem.GetMailBody()));
            }

            HtmlBannerRequest.Insert(mailItem, RequestShareInfo, windowType);
        }
        finally
        {
            ComObjectHelper.Release(mailItem);
        }
    }

    public override void UpdateBanner() => InsertBanner();

    public override void RemoveBanner()
    {
        var mailItem = GetActiveMailItem(out _);
        try
        {
            var body = mailItem.GetMailBody();
            if (string.IsNullOrWhiteSpace(body) || !body.Contains(RequestShareInfo!.URL)) { return; }

            mailItem.SetMailBody(RemoveLink(body));
        }
        finally
        {
            ComObjectHelper.Release(mailItem);
        }
    }

    /// <summary>
    /// Matches the paragraph BannerUtils.TextInsert writes: the HTML-encoded mask parts around an
    /// anchor to this request's URL.
    /// </summary>
    private string RemoveLink(string body)
    {
        var parts = RequestShareInfo!.GetRequestMask().Split('#');
        if (parts.Length != 3) { return body; }

        var pattern = "(?:<p>)?" + Regex.Escape(HttpUtility.HtmlEncode(parts[0])) +
                      "<a[^>]*" + Regex.Escape(HttpUtility.HtmlAttributeEncode(RequestShareInfo.URL)) + "[^>]*>" +
                      Regex.Escape(HttpUtility.HtmlEncode(parts[1])) + "</a>" +
                      Regex.Escape(HttpUtility.HtmlEncode(parts[2])) + "(?:</p>)?";
        return Regex.Replace(body, pattern, string.Empty);
    }
}
