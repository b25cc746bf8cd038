/*
 * Code-behind for the options dialog: it limits its height to 96 less than the primary screen and
 * binds a newly created view model.
 */
using System.Windows;
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero.Wpf.Views.OptionsDialog
{
    public partial class OptionsDialogView : UserControl
    {
        public OptionsDialogView()
        {
            MaxHeight = SystemParameters.PrimaryScreenHeight - 96;
            InitializeComponent();
            DataContext = new OptionsDialogViewModel();
        }
    }
}
