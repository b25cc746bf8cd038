using Mitero.Banner;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.Mail;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services.BannerService.Providers;

/// <summary>
/// Request banner provider for messages without a Word editor. The base gets no document; the
/// MailItem is kept instead.
/// </summary>
public class TextBannerRequestProvider : BannerProviderBase
{
    private readonly MailItem mailItem;
    private RequestShareInfo? RequestShareInfo => ShareInfo as RequestShareInfo;

    public TextBannerRequestProvider(ShareInfoBase shareInfo, MailItem mailItem)
        : base(shareInfo, null)
    {
        this.mailItem = mailItem;
    }

    /// <summary>
    /// A body that already holds the request's link is left alone.
    /// </summary>
    public override void InsertBanner() => TextBannerRequest.Insert(mailItem, RequestShareInfo!);

    /// <summary>
    /// The line is rebuilt from the current mask and link.
    /// </summary>
    public override void UpdateBanner()
    {
        RemoveBanner();
        InsertBanner();
    }

    /// <summary>
    /// Removes the line TextBannerRequest.Insert wrote: the mask filled with the request's link.
    /// </summary>
    public override void RemoveBanner()
    {
        var line = BannerUtils.CreateStringFromMask(RequestShareInfo!.GetRequestMask(), RequestShareInfo.URL);
        var body = mailItem.GetMailBody() ?? string.Empty;
        if (line == null || !body.Contains(line)) { return; }

        mailItem.SetMailBody(body.Replace(line, string.Empty));
    }
}
