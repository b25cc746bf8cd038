using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services.BannerService.Providers;

/// <summary>
/// Send banner provider for messages without a Word editor. The base gets no document; the MailItem
/// is kept instead.
/// </summary>
public class TextBannerSendProvider : BannerProviderBase
{
    private readonly MailItem mailItem;
    private SendShareInfo? SendShareInfo => ShareInfo as SendShareInfo;

    public TextBannerSendProvider(ShareInfoBase shareInfo, MailItem mailItem)
        : base(shareInfo, null)
    {
        this.mailItem = mailItem;
    }
}
