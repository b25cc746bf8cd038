/*
 * Code-behind for a user control that loads its XAML and binds it to the supplied message box view
 * model.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.MessageBox;

namespace Mitero.Wpf.Views.MessageBox
{
    public partial class MessageBoxView : UserControl
    {
        public MessageBoxView(MessageBoxViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
