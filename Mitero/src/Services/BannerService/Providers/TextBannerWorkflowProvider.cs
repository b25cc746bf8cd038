/*
 * Inserts, updates and removes the plain-text workflow banner. It finds an existing banner by the
 * workflow's URL. To remove it, the provider rebuilds the banner's first line and cuts from there
 * to the separator line after the URL.
 */
using System;
using Mitero.Banner;
using Mitero.Exceptions;
using Mitero.Extensions;
using Mitero.Mail;
using Mitero.Services;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services.BannerService.Providers;

public class TextBannerWorkflowProvider : BannerProviderBase
{
    private const string Separator = "-----------------------------------------";
    private readonly MailItem mailItem;
    private WorkflowInfo? WorkflowInfo => ShareInfo as WorkflowInfo;

    public TextBannerWorkflowProvider(ShareInfoBase shareInfo, MailItem mailItem)
        : base(shareInfo, null)
    {
        this.mailItem = mailItem;
    }

    /// <summary>
    /// TextBannerWorkflow adds a copy on every call, so a banner already in the body (found by
    /// its link) is rebuilt instead.
    /// </summary>
    public override void InsertBanner()
    {
        if ((mailItem.GetMailBody() ?? string.Empty).Contains(WorkflowInfo!.URL))
        {
            // UpdateBanner removes the banner first, so if that removal throws, nothing is
            // inserted.
            UpdateBanner();
            return;
        }

        TextBannerWorkflow.Insert(mailItem, WorkflowInfo);
    }

    public override void UpdateBanner()
    {
        RemoveBanner();
        TextBannerWorkflow.Insert(mailItem, WorkflowInfo!);
    }

    /// <summary>
    /// The banner runs from its localized first line to the separator line after the workflow's
    /// link, as TextBannerWorkflow writes it.
    /// </summary>
    public override void RemoveBanner()
    {
        var body = mailItem.GetMailBody() ?? string.Empty;
        // The search is ordinal, so the URL must match character for character.
        var linkIndex = body.IndexOf(WorkflowInfo!.URL, StringComparison.Ordinal);
        if (linkIndex < 0) { return; }

        // The first line is rebuilt from the culture, workflow type and current user name. If any
        // of these differs from when the banner was written, the line is not found and removal
        // throws.
        var culture = WorkflowInfo.Options.ResolveBannerCulture();
        var workflowText = WorkflowInfo.WorkflowOptions.WorkflowType == global::ShareFile.Api.Client.Models.WorkflowType.Feedback
            ? culture.GetLocalizedResource("Workflows_HtmlBannerFeedback")
            : culture.GetLocalizedResource("Workflows_HtmlBannerApproval");
        var userFullName = ServiceLocator.Current.GetInstance<ISettingsProvider>().ShareFileSettings.User.FullName;
        var firstLine = string.Format(culture.GetLocalizedResource("Workflows_TextBannerContent"), userFullName, workflowText);
        var endLine = Separator + Environment.NewLine;

        // LastIndexOf searches backward from the link, so it finds the nearest first line before
        // the URL.
        var start = body.LastIndexOf(firstLine, linkIndex, StringComparison.Ordinal);
        // The separator is searched forward from the link, and its trailing newline is part of the
        // match.
        var end = body.IndexOf(endLine, linkIndex, StringComparison.Ordinal);
        if (start < 0 || end < 0)
        {
            throw new BannerException("Unable to find the workflow text banner in the message body.");
        }

        // With start 10, end 50 and a 43-character end line, 83 characters are removed: index 10
        // through 92, including the separator's newline.
        mailItem.SetMailBody(body.Remove(start, end + endLine.Length - start));
    }
}
