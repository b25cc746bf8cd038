/*
 * Runs a ShareFile approval or feedback workflow from Outlook in two stages. InitiateWorkflowAsync
 * passes through several gates: the feature setting, network connectivity and login. It then shows
 * the workflow dialog and, optionally, a help dialog, and stores a WorkflowInfo on the active mail
 * item before inserting a banner. ProcessWorkflowsAsync later takes the WorkflowInfo entries in a
 * SendSpecification, uploads local files where needed, and creates each workflow through the
 * ShareFile client. Once every workflow is created, it finalizes them on the mail item found by
 * EntryID through the delayed action service. CreateWorkflow writes the returned link into
 * WorkflowInfo.URL, which that finalization step then uses.
 */
using Obrotro.ContentCollaboration.Libraries.FluentFlags;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Mail;
using Mitero.Messages;
using Mitero.Models;
using Mitero.Properties;
using Mitero.ShareInfo;
using Mitero.Utility;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.Dialogs.Workflows;
using Mitero.Wpf.ViewModels.MessageBox;
using Microsoft.Office.Interop.Outlook;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Entities;
using ShareFile.Api.Client.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Mitero.Services
{
    public class WorkflowService : IWorkflowService
    {
        private const string LogPrefix = "[WorkflowService]";
        /// <summary>
        /// Used only by CreateWorkflow when the options carry no due date: a workflow created on a
        /// given day is due at midnight 30 days later.
        /// </summary>
        private const int DefaultDueDateDays = 30;

        private readonly Application outlookApp;
        private readonly ILoggingService loggingService;
        private readonly IUploadService uploadService;
        private readonly ISettingsProvider settingsProvider;
        private readonly ILoginService loginService;
        private readonly IDelayedActionService delayedActionService;
        private readonly Banner.IBannerService bannerService;
        private readonly Analytics.IAnalyticsService analyticsService;

        public WorkflowService(
            Application outlookApp,
            ILoggingService loggingService,
            IUploadService uploadService,
            ISettingsProvider settingsProvider,
            ILoginService loginService,
            IDelayedActionService delayedActionService,
            Banner.IBannerService bannerService,
            Analytics.IAnalyticsService analyticsService)
        {
            this.outlookApp = outlookApp;
            this.loggingService = loggingService;
            this.uploadService = uploadService;
            this.settingsProvider = settingsProvider;
            this.loginService= loginService;
            this.delayedActionService = delayedActionService;
            this.bannerService = bannerService;
            this.analyticsService = analyticsService;
        }

        /// <summary>
        /// Each gate that fails returns without throwing, showing a dialog or only logging. Only
        /// the mail-item stage is wrapped in try/catch, and its errors are reported through
        /// Messenger instead of reaching the caller.
        /// </summary>
        public async Task InitiateWorkflowAsync(OutlookWindowType windowType)
        {
            if (!settingsProvider.ShareFileSettings.WorkflowsEnabled)
            {
                loggingService.Error($"{LogPrefix} Workflows feature is disabled but user initiated via ribbon button.");
                return;
            }

            loggingService.Info($"{LogPrefix} Initiating workflow.");

            // Connectivity is checked before login, so an offline user sees the network warning
            // and no login attempt is made.
            if (!ServiceLocator.Current.GetInstance<Connection.IConnectionService>().IsConnected())
            {
                var messageBoxModel = new MessageBoxViewModel
                {
                    MessageHeaderText = Localized.NetworkNotDetected,
                    MessageText = Localized.OffLineNoPreviousLogin,
                    MessageIcon = MessageBoxIconType.WarningOrange
                };
                MessageBoxHost messageBox = new MessageBoxHost(messageBoxModel)
                {
                    Text = Localized.NetworkNotDetected
                };

                messageBox.ShowDialog(new OutlookWin32Window(windowType));
                return;
            }

            // The && short-circuits, so LogIn runs only when the user is not already logged in
            // online, and the warning appears only if that attempt returns false.
            if (!loginService.LoggedInOnline 
                && !(await loginService.LogIn().ContinueOnUIThread()))
            {
                var messageBoxModel = new MessageBoxViewModel
                {
                    MessageHeaderText = Localized.UnableToAuth,
                    MessageText = Localized.LoginToUseFeature,
                    MessageIcon = MessageBoxIconType.WarningOrange
                };
                MessageBoxHost messageBox = new MessageBoxHost(messageBoxModel)
                {
                    Text = Localized.UnableToAuth
                };

                messageBox.ShowDialog(new OutlookWin32Window(windowType));
                return;
            }

            loggingService.Info($"{LogPrefix} Displaying workflow dialog.");
            var workflowDialog = new WorkflowApprovalHost();
            // Any result other than OK, including closing the window, is treated as a cancel and
            // nothing is attached to the mail.
            if (workflowDialog.ShowDialog(new OutlookWin32Window(windowType)) != System.Windows.Forms.DialogResult.OK)
            {
                loggingService.Info($"{LogPrefix} User canceled workflow dialog.");
                return;
            }
                
            var workflowView = workflowDialog.Result;
            // TryGetValue leaves skipWorkflowHelp false when this workflow type has no entry yet,
            // so the help dialog is shown until the user opts out for that type.
            settingsProvider.PluginSettings.SkipWorkflowHelp.TryGetValue(workflowView.Options.WorkflowType, out var skipWorkflowHelp);

            if (!skipWorkflowHelp)
            {
                var helpDialog = new WorkflowHelpHost(workflowView.Options.WorkflowType);
                var helpResult = helpDialog.ShowDialog(new OutlookWin32Window(windowType));

                // Only an OK result stores the user's skip choice and saves settings; any other
                // result leaves the stored choice unchanged.
                if (helpResult == System.Windows.Forms.DialogResult.OK)
                {
                    settingsProvider.PluginSettings.SkipWorkflowHelp[workflowView.Options.WorkflowType] = helpDialog.SkipConfirmation;
                    settingsProvider.PluginSettings.Save();
                }
            }

            // Declared outside the try so the finally block can release whichever of these Outlook
            // objects were obtained; any of them may still be null there.
            Explorer explorer = null;
            Inspector inspector = null;
            MailItem mailItem = null;
            
            try
            {

                if (windowType == OutlookWindowType.Explorer)
                {
                    explorer = outlookApp.ActiveExplorer();
                    // In the explorer window, the target is the inline reply or forward being
                    // composed, which is null when none is open.
                    mailItem = explorer?.ActiveInlineResponse();
                }
                else
                {
                    inspector = outlookApp.ActiveInspector();
                    mailItem = inspector?.CurrentItem as MailItem;
                }

                // The failure is only logged; the calls below still receive the null mailItem, and
                // anything they throw lands in the catch block.
                if (mailItem == null)
                {
                    loggingService.Error($"{LogPrefix} Unable to get active mailItem for {windowType.ToString()}");
                }

                // Order matters: the file and destination are set on the WorkflowInfo before Save
                // writes it to the mail item, and the banner is built from the saved object.
                var workflowInfo = new WorkflowInfo(workflowView.Options);
                workflowInfo.TryAddFile(mailItem, workflowView.File);
                workflowInfo.Destination = workflowView.Destination;
                workflowInfo.Save(mailItem);

                // The banner task is not awaited, so this method completes without waiting for the
                // banner to be inserted.
                bannerService.InsertBannerAsync(workflowInfo, windowType).Forget();
            }
            catch (Exception ex)
            {
                loggingService.Error(ex, $"{LogPrefix} Unable to initiate workflow.");
                Messenger.Current.Send(new DisplayErrorNotificationMessage
                {
                    UserMessage = Localized.LinkInsertWorkflowError,
                    SupportMessage = ex.Message,
                    Window = windowType
                });
            }
            finally
            {
                // All three references are passed to Release together, whether or not each was
                // assigned.
                new object[] { explorer, inspector, mailItem }.Release();
            }
        }

        /// <summary>
        /// workflowInfoList is a deferred LINQ query, so Any, Count and both foreach loops each
        /// re-filter ShareInfoList. Workflows are processed one at a time. Any exception ends the
        /// method, which skips the remaining workflows and the finalization step.
        /// </summary>
        public async Task ProcessWorkflowsAsync(SendSpecification sendSpec)
        {
            var workflowInfoList = sendSpec.ShareInfoList.OfType<WorkflowInfo>();

            if (!workflowInfoList.Any())
            {
                loggingService.Info($"{LogPrefix} Skipping workflow processing - no workflows.");
                return;
            }

            loggingService.Info($"{LogPrefix} Processing {workflowInfoList.Count()} workflows");

            foreach (var workflow in workflowInfoList)
            {
                loggingService.Info($"{LogPrefix} Processing workflow {workflow.TempID}");

                if(workflow.File == null)
                {
                    throw new InvalidOperationException("No file selected for workflow");
                }

                Uri itemUri = null;

                // A local file must first be uploaded to the chosen destination to get a URL; any
                // other file type already has one in File.Url.
                if(workflow.File.Type == SFFileType.Local)
                {
                    if(workflow.Destination == null)
                    {
                        throw new InvalidOperationException("No destination was set for workflow upload");
                    }

                    loggingService.Info($"{LogPrefix} Uploading file");
                    var uploadResult = await uploadService.UploadAsync(
                        new[] { workflow.File },
                        workflow.WorkflowOptions.Due ?? new DateTime(),
                        workflow.Destination.url,
                        logUpload: false,
                        sendShareInfo: null,
                        zoneService: workflow.File.Zone?.ZoneServices);

                    // Only the first uploaded file's URL is used. If UploadedFiles is empty,
                    // FirstOrDefault returns null and reading .url throws.
                    itemUri = uploadResult.UploadedFiles.FirstOrDefault().url;
                }
                else
                {
                    itemUri = new Uri(workflow.File.Url);
                }

                // The returned Workflow is not used here; what matters is that CreateWorkflow sets
                // workflow.URL.
                await CreateWorkflow(workflow, sendSpec, itemUri);
            }

            // Runs only after every workflow has been created. For each workflow it finalizes the
            // share ID, cleans the WorkflowInfo from the mail item and saves it, so the item is
            // saved once per workflow.
            await delayedActionService.ExecuteAsync(() =>
            {
                ServiceLocator.Current.GetInstance<IMailService>().FindMailItemByEntryID(sendSpec.EntryID, m =>
                {
                    foreach (var workflow in workflowInfoList)
                    {
                        m.FinalizeShareID(workflow);
                        workflow.Clean(m);
                        m.Save();
                    }
                });
            });
        }

        /// <summary>
        /// Builds the creation parameters from the send recipients and the workflow options. It
        /// calls the create method that matches the workflow type and records the returned
        /// shareable link on the WorkflowInfo.
        /// </summary>
        private async Task<Workflow> CreateWorkflow(WorkflowInfo workflow, SendSpecification sendSpec, Uri itemUri)
        {
            if (sendSpec == null)
            {
                throw new ArgumentNullException(nameof(sendSpec));
            }

            loggingService.Info($"{LogPrefix} Creating {workflow.WorkflowOptions.WorkflowType} workflow.");

            var recipients = sendSpec.RecipientsToAlias;

            // To recipients become assignees and Cc recipients become read-only participants. No
            // other recipient list is read, so no one else is added.
            var participants = recipients.ToRecipients.Select(i => CreateWorkflowParticipant(i, WorkflowRole.Assignee))
                .Concat(recipients.CcRecipients.Select(i => CreateWorkflowParticipant(i, WorkflowRole.ReadOnly)));

            // Distribution is always Secure. RestartOnNewVersion is passed through but is logged
            // to analytics only for approval workflows.
            var creationParams = new CreateWorkflowParams
            {
                Due = workflow.WorkflowOptions.Due ?? DateTime.Today.AddDays(DefaultDueDateDays),
                Participants = participants,
                Message = workflow.WorkflowOptions.Message,
                RestartOnNewVersion = workflow.WorkflowOptions.RestartOnNewVersion,
                DistributionMethod = DistributionMethod.Secure,
            };

            var isLocalFile = workflow.File.Type == SFFileType.Local;
            var client = ServiceLocator.Current.GetInstance<IInternalShareFileClient>();
            Workflow newWorkflow = null;

            // Analytics are logged only after the create call returns, so a failed creation logs
            // no event. Any other workflow type is rejected before any server call.
            switch(workflow.WorkflowOptions.WorkflowType)
            {
                case WorkflowType.Approval:
                    newWorkflow = await client.Workflows.CreateApproval(itemUri, creationParams).ExecuteAsync();
                    analyticsService.LogEvent(analyticsService.Events.Workflow.Approval(isLocalFile, creationParams.Due, creationParams.RestartOnNewVersion));
                    break;

                case WorkflowType.Feedback:
                    newWorkflow = await client.Workflows.CreateFeedback(itemUri, creationParams).ExecuteAsync();
                    analyticsService.LogEvent(analyticsService.Events.Workflow.Feedback(isLocalFile, creationParams.Due));
                    break;
                default:
                    throw new InvalidOperationException($"Unknown workflow type: {workflow.WorkflowOptions.WorkflowType}");
            }

            // At this point the workflow already exists on the server; this exception only stops
            // the link from being recorded.
            if (newWorkflow.ShareableLinkUrl == null)
            {
                throw new InvalidOperationException("Workflow was created, but no link was returned.");
            }
            // This URL is what the later finalization step finds on the WorkflowInfo.
            workflow.URL = newWorkflow.ShareableLinkUrl.ToString();

            return newWorkflow;
        }

        /// <summary>
        /// The participant's contact carries only the email address; no name or other contact data
        /// is set.
        /// </summary>
        private static WorkflowParticipant CreateWorkflowParticipant(string email, WorkflowRole role)
        {
            return new WorkflowParticipant
            {
                Contact = new Contact{
                    Email = email
                },
                Role = role
            };
        }
    }
}
