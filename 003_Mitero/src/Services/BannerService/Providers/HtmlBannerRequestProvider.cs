using Mitero.Extensions;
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
}
