using Mitero.Banner;
using Mitero.Extensions;
using Mitero.Helpers;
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

    /// <summary>
    /// A banner already in the body (found by TempID) is rebuilt in place.
    /// </summary>
    public override void InsertBanner()
    {
        var mailItem = GetActiveMailItem(out _);
        try
        {
            HtmlBannerWorkflow.Insert(mailItem, WorkflowInfo!);
        }
        finally
        {
            ComObjectHelper.Release(mailItem);
        }
    }

    /// <summary>
    /// Insert finds the banner by its id and replaces it.
    /// </summary>
    public override void UpdateBanner() => InsertBanner();

    public override void RemoveBanner()
    {
        var mailItem = GetActiveMailItem(out _);
        try
        {
            HtmlBannerWorkflow.Remove(mailItem, WorkflowInfo!);
        }
        finally
        {
            ComObjectHelper.Release(mailItem);
        }
    }
}
