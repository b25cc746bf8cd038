/*
 * Binds the item browser markup to the view model it is handed, which is set as DataContext once
 * the components load.
 */
using System.Windows.Controls;
using Mitero.Wpf.ViewModels.ItemBrowser;

namespace Mitero.Wpf.Views.ItemBrowser
{
    public partial class ItemBrowserView : UserControl
    {
        public ItemBrowserView(IItemBrowserViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
