/*
 * Shows the custom share options view: the view model it is given becomes its DataContext, which
 * its XAML bindings read.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.CustomShareOptions;

namespace Mitero.Wpf.Views.CustomShareOptions
{
    public partial class CustomShareOptionsView : UserControl
    {
        public CustomShareOptionsView(CustomShareOptionsViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
