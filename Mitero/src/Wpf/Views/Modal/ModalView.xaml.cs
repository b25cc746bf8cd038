/*
 * Modal view whose markup binds to the ModalViewModel it receives, set as DataContext after
 * InitializeComponent.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.Modal;

namespace Mitero.Wpf.Views.Modal
{
    public partial class ModalView : UserControl
    {
        public ModalView(ModalViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
