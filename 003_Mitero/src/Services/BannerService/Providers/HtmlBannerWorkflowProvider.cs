using Mitero.Extensions;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Mitero.Services.BannerService.Providers;

/// <summary>
/// Banner provider for workflows in Word-edited messages. WorkflowInfo is null if ShareInfo is
/// another type.
/// </summary>
public class HtmlBannerWorkflowProvider : BannerProviderBase
{
    private WorkflowInfo? WorkflowInfo => ShareInfo as WorkflowInfo;

    public HtmlBannerWorkflowProvider(ShareInfoBase shareInfo, Document document)
        : base(shareInfo, document)
    {
    }
}
