/*
 * Code-behind for the link insertion options page, binding it to a new view model each time one is
 * constructed.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.OptionsDialog;

namespace Mitero.Wpf.Views.OptionsDialog
{
    public partial class LinkInsertionOptionsView : UserControl
    {
        public LinkInsertionOptionsView()
        {
            InitializeComponent();
            DataContext = new LinkInsertionOptionsViewModel();
        }
    }
}
