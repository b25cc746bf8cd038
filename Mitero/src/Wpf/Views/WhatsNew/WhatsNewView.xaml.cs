/*
 * Binds the what's-new markup to the view model passed in, which is made its DataContext after
 * InitializeComponent.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.WhatsNew;

namespace Mitero.Wpf.Views.WhatsNew
{
    public partial class WhatsNewView : UserControl
    {
        public WhatsNewView(WhatsNewViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
