/*
 * Binds the submit-logs markup to the given view model, which is set as its DataContext once the
 * components load.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.SubmitLogs;

namespace Mitero.Wpf.Views.SubmitLogs
{
    public partial class SubmitLogsView : UserControl
    {
        public SubmitLogsView(SubmitLogsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
