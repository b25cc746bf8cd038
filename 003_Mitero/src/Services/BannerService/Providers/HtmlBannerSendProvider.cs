using Mitero.Extensions;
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
}
