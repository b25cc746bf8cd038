using System.Linq;
using Mitero.Banner;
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

    /// <summary>
    /// A banner already in the body (found by TempID) is rebuilt in place.
    /// </summary>
    public override void InsertBanner() => TextBannerSend.Insert(mailItem, SendShareInfo!);

    /// <summary>
    /// Rebuilds the banner from the current file list; with no file left the banner is removed.
    /// </summary>
    public override void UpdateBanner()
    {
        if (SendShareInfo!.Files.Any())
        {
            InsertBanner();
        }
        else
        {
            RemoveBanner();
        }
    }

    public override void RemoveBanner() => TextBannerSend.Remove(mailItem, SendShareInfo!);
}
