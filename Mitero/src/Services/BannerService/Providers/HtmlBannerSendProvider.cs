using System.Linq;
using Mitero.Banner;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using HtmlAgilityPack;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Mitero.Services.BannerService.Providers;

/// <summary>
/// Banner provider for send shares in Word-edited messages. SendShareInfo is null if ShareInfo is
/// another type.
/// </summary>
public class HtmlBannerSendProvider : BannerProviderBase
{
    private SendShareInfo? SendShareInfo => ShareInfo as SendShareInfo;

    public HtmlBannerSendProvider(ShareInfoBase shareInfo, Document document)
        : base(shareInfo, document)
    {
    }

    /// <summary>
    /// A banner already in the body (found by TempID) is rebuilt in place.
    /// </summary>
    public override void InsertBanner()
    {
        var mailItem = GetActiveMailItem(out var windowType);
        try
        {
            HtmlBannerSend.Insert(mailItem, SendShareInfo!, windowType);
        }
        finally
        {
            ComObjectHelper.Release(mailItem);
        }
    }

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

    public override void RemoveBanner()
    {
        var mailItem = GetActiveMailItem(out _);
        try
        {
            HtmlBannerSend.Remove(mailItem, SendShareInfo!);
        }
        finally
        {
            ComObjectHelper.Release(mailItem);
        }
    }
}
