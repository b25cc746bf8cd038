/*
 * Code-behind for the help options page: it caps its height 96 below the primary screen and binds
 * the view model from the shared locator.
 */
using System.Windows;
using System.Windows.Controls;
using static Mitero.Ioc;

namespace Mitero.Wpf.Views.OptionsDialog
{
    public partial class HelpOptionsView : UserControl
    {
        public HelpOptionsView()
        {
            MaxHeight = SystemParameters.PrimaryScreenHeight - 96;
            InitializeComponent();
            DataContext = ViewModelLocator.HelpOptionsViewModel;
        }
    }
}
