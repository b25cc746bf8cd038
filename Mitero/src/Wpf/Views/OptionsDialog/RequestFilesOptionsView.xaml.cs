/*
 * Shows the request-files options with a view model it creates itself. The view can grow no taller
 * than the primary screen height minus 96, so 1200 gives 1104.
 */
using System.Windows;
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero.Wpf.Views.OptionsDialog
{
    public partial class RequestFilesOptionsView : UserControl
    {
        public RequestFilesOptionsView()
        {
            MaxHeight = SystemParameters.PrimaryScreenHeight - 96;
            InitializeComponent();
            DataContext = new RequestFilesOptionsViewModel();
        }
    }
}
