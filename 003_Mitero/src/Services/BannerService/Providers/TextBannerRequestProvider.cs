using Mitero.Exceptions;
using Mitero.Extensions;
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
}
