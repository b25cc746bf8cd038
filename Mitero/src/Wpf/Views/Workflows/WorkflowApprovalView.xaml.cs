/*
 * Lets the user choose the document for an approval or feedback request, either a local file or a
 * cloud item, and a destination folder and request type, writing each choice into the shared
 * StartWorkflowViewModel. The file and folder pickers open as modal dialogs owned by the parent
 * host, and a cancelled or empty pick leaves the view model as it was. OK checks the view model
 * and reports OK through the parent's DialogResult only when every check passes. Cancel reports
 * Cancel the same way.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mitero.Services;
using Mitero.ShareInfo;
using Mitero.Wpf.Dialogs.ItemBrowser;
using Mitero.Wpf.Dialogs.Workflows;
using Mitero.Wpf.Models;
using Mitero.Wpf.ViewModels.Workflows;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.Views.Workflows
{
    /// <summary>
    /// Collects the document, where a local document is uploaded, and the review options. The
    /// pickers are dialogs of their own, owned by the parent host.
    /// </summary>
    public partial class WorkflowApprovalView : UserControl
    {
        private readonly WorkflowApprovalHost parent;
        private readonly StartWorkflowViewModel viewModel;

        public WorkflowApprovalView(WorkflowApprovalHost parent, StartWorkflowViewModel viewModel)
        {
            this.parent = parent;
            this.viewModel = viewModel;
            InitializeComponent();
            DataContext = viewModel;
            // Every request starts as an approval. WorkflowType_Checked changes it when a radio
            // button is checked.
            viewModel.Options.WorkflowType = WorkflowType.Approval;
        }

        private void LocalFileButton_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.OpenFileDialog { Multiselect = false })
            {
                // Owned by the parent host, so the picker is modal over it. Any result other than
                // OK leaves the current selection unchanged.
                if (dialog.ShowDialog(parent) == System.Windows.Forms.DialogResult.OK)
                {
                    viewModel.SelectFile(dialog.FileName);
                }
            }
        }

        private void CloudFileButton_Click(object sender, RoutedEventArgs e)
        {
            var item = PickItem(ItemBrowserUsage.Workflow);
            if (item != null)
            {
                // The cloud item is turned into the file info the view model takes. A local file
                // is passed by path instead.
                viewModel.SelectFile(SFFileInfo.ShareFileInfoSelector(item));
            }
        }

        private void DestinationLink_Click(object sender, RoutedEventArgs e)
        {
            // Only a Folder is taken. Picking nothing, or an item that is not a folder, keeps the
            // previous destination.
            if (PickItem(ItemBrowserUsage.SaveToFolder) is Folder folder)
            {
                viewModel.Destination = folder;
            }
        }

        private Item PickItem(ItemBrowserUsage usage)
        {
            var windowManager = Ioc.ServiceLocator.GetInstance<IWindowManager>();
            var browser = windowManager.ShowDialog(() => new ItemBrowserHost(new ItemBrowserOptions { ItemBrowserUsage = usage }), parent);
            // The browser can return several items, and only the first counts. When the browser
            // gives no result, the pick is null.
            return browser.Result?.FirstOrDefault();
        }

        private void WorkflowType_Checked(object sender, RoutedEventArgs e)
        {
            // Any radio button's Checked event lands here. The type is Feedback only when
            // FeedbackRadioButton is checked, and Approval otherwise, including while that field
            // is still null.
            viewModel.Options.WorkflowType = FeedbackRadioButton?.IsChecked == true ? WorkflowType.Feedback : WorkflowType.Approval;
        }

        /// <summary>
        /// Accepts only a complete request: a document, a folder for a local document, and a due
        /// date in range.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and stop at the first failure, so only one message shows at
            // a time and the dialog stays open.
            if (!viewModel.HasFile)
            {
                ErrorText.Text = "Choose a document.";
                return;
            }

            // A destination folder is demanded only when the view model reports IsExternal.
            if (viewModel.IsExternal && viewModel.Destination == null)
            {
                ErrorText.Text = "Choose the folder to upload the document to.";
                return;
            }

            if (!viewModel.Options.DueDateIsValid)
            {
                // The limit in the message is read from MaxDaysInFuture, so the text follows the
                // same value the check uses.
                ErrorText.Text = $"Choose a due date within {WorkflowOptionsViewModel.MaxDaysInFuture} days.";
                return;
            }

            // Reached only after all three checks pass.
            parent.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            parent.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
    }
}
