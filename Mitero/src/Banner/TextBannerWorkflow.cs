/*
 * Prepends a plain text banner for a review workflow to an Outlook mail body. CreateBanner builds
 * localized lines: one naming the user and the workflow kind, then the file name, a review prompt,
 * the URL, an optional due date and a closing separator. InsertNewBanner places them before the
 * existing body.
 */
using System;
using System.Text;
using Mitero.Mail;
using Mitero.Extensions;
using Mitero.Services;
using Ioc = GalaSoft.MvvmLight.Ioc;
using Mitero.ShareInfo;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Banner {
    using static Mitero.Helpers.LoggingHelper;

    public static class TextBannerWorkflow {
        private const string Separator = "-----------------------------------------";

        /// <summary>
        /// No TempID check is made here, so each call prepends another banner.
        /// </summary>
        public static void Insert(MailItem item, WorkflowInfo info) {
            if (item == null) { throw new ArgumentNullException(nameof(item)); }
            if (info == null) { throw new ArgumentNullException(nameof(info)); }

            InsertNewBanner(item, info);
        }

        private static void InsertNewBanner(MailItem item, WorkflowInfo info) {
            // An exception from CreateBanner, such as one from a null info.File, or from reading
            // the body leaves the body unchanged and is only logged.
            try {
                var banner = CreateBanner(info);
                var mailBody = item.GetMailBody() ?? string.Empty;

                var newBody = banner + mailBody;
                
                item.SetMailBody(newBody);
            }
            catch (Exception ex) {
                LoggingService.Error(ex, "Error: Unable to insert send file text banner");
            }
        }

        private static string CreateBanner(WorkflowInfo info) {
            var settingsProvider = Ioc.ServiceLocator.GetInstance<ISettingsProvider>();
            var culture = info.Options.ResolveBannerCulture();
            
            var workflowText = info.WorkflowOptions.WorkflowType == ShareFile.Api.Client.Models.WorkflowType.Feedback
                ? culture.GetLocalizedResource("Workflows_HtmlBannerFeedback")
                : culture.GetLocalizedResource("Workflows_HtmlBannerApproval");
            // Despite its name, this holds the localized due-date format string, chosen by the
            // same feedback-or-approval test as workflowText.
            var dueDateTextResourceId = info.WorkflowOptions.WorkflowType == ShareFile.Api.Client.Models.WorkflowType.Feedback
                ? culture.GetLocalizedResource("Workflows_TextDueDateFeedback")
                : culture.GetLocalizedResource("Workflows_TextDueDateApproval");
            
            var userFullName = settingsProvider.ShareFileSettings.User.FullName;
            var workflowFileName = info.File.Name;
            // Computed even without a due date but written only when Due has a value.
            // ToShortDateString uses the current thread culture.
            var workflowDueDate = info.WorkflowOptions.Due.GetValueOrDefault().ToShortDateString();
            var workflowUrl = info.URL;

            var sb = new StringBuilder();
            sb.Append(string.Format(culture.GetLocalizedResource("Workflows_TextBannerContent"), userFullName, workflowText));
            sb.Append(Environment.NewLine);
            sb.Append("- " + workflowFileName);
            sb.Append(Environment.NewLine);
            sb.Append(culture.GetLocalizedResource("Workflows_TextReviewDocument"));
            sb.Append(Environment.NewLine);
            sb.Append("- " + workflowUrl);
            sb.Append(Environment.NewLine);
            // A workflow without a due date leaves the due line out.
            if (info.WorkflowOptions.Due.HasValue)
            {
                sb.Append(string.Format(dueDateTextResourceId, workflowDueDate));
                sb.Append(Environment.NewLine);
            }
            // The separator line ends the banner, so the original body starts on the line after
            // it.
            sb.Append(Separator);
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }
    }
}
