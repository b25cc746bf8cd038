/*
 * Code-behind that binds the supplied message box view model and also exposes that same instance
 * through a read-only property.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.MessageBox;

namespace Mitero.Wpf.Views.MessageBox
{
    public partial class MissingHashView : UserControl
    {
        public MessageBoxViewModel ViewModel { get; }

        public MissingHashView(MessageBoxViewModel viewModel)
        {
            InitializeComponent();
            DataContext = ViewModel = viewModel;
        }
    }
}
