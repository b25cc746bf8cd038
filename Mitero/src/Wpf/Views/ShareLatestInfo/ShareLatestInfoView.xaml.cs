/*
 * Binds the share latest info markup to the view model passed in, which becomes its DataContext
 * after the components load.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.ShareLatestInfo;

namespace Mitero.Wpf.Views.ShareLatestInfo
{
    public partial class ShareLatestInfoView : UserControl
    {
        public ShareLatestInfoView(ShareLatestInfoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
