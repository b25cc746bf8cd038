/*
 * Keeps only items whose underlying model is a Folder and drops everything else.
 */
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class FoldersOnlyFilter : ItemFilterBase
    {
        public FoldersOnlyFilter()
        {
            Filter = item => item.Item is Folder;
        }
    }
}
