using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services.BannerService.Providers;

/// <summary>
/// Workflow banner provider for messages without a Word editor. The base gets no document; the
/// MailItem is kept instead.
/// </summary>
public class TextBannerWorkflowProvider : BannerProviderBase
{
    private readonly MailItem mailItem;
    private WorkflowInfo? WorkflowInfo => ShareInfo as WorkflowInfo;

    public TextBannerWorkflowProvider(ShareInfoBase shareInfo, MailItem mailItem)
        : base(shareInfo, null)
    {
        this.mailItem = mailItem;
    }
}
