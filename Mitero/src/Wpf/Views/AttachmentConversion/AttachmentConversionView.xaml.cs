/*
 * Code-behind that builds the view and binds it to the view model passed to its constructor.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.AttachmentConversion;

namespace Mitero.Wpf.Views.AttachmentConversion
{
    public partial class AttachmentConversionView : UserControl
    {
        public AttachmentConversionView(AttachmentConversionViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
