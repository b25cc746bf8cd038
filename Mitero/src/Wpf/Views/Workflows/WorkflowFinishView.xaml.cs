/*
 * Code-behind for the final workflow step: it swaps in feedback wording for feedback workflows,
 * and on save writes the skip-confirmation choice and an OK result back to the hosting dialog.
 */
using System.Windows;
using System.Windows.Controls;
using Mitero.Localization;
using Mitero.Wpf.Dialogs.Workflows;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.Views.Workflows
{
    public partial class WorkflowFinishView : UserControl
    {
        private readonly WorkflowHelpHost parent;

        public WorkflowFinishView(WorkflowHelpHost parent, WorkflowType type)
        {
            this.parent = parent;
            InitializeComponent();

            // Other workflow types keep the texts defined in the XAML.
            if (type == WorkflowType.Feedback)
            {
                AddingTitle.Text = Localized.Workflows_AddingReviewers;
                Description.Text = Localized.Workflows_FeedbackDescription;
                ToInfo.Text = Localized.Workflows_FeedbackToInfo;
                CcInfo.Text = Localized.Workflows_FeedbackCcInfo;
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // An unset (null) checkbox state counts as false.
            parent.SkipConfirmation = SkipCheckbox.IsChecked.GetValueOrDefault();
            parent.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
