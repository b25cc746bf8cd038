using System.Windows.Controls;
using Mitero.Wpf.ViewModels.MessageBox;

namespace Mitero.Wpf.Views.MessageBox
{
    public partial class MissingHashView : UserControl
    {
        public MissingHashView(MessageBoxViewModel viewModel)
        {
            // Shares the MessageBoxViewModel type but has only the single positive button.
            InitializeComponent();
            ViewModel = viewModel;
            DataContext = viewModel;
        }

        public MessageBoxViewModel ViewModel { get; }
    }
}
