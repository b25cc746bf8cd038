/*
 * Sets selectability from the item's kind alone: true for folders or files as the two flags allow,
 * false otherwise. It can therefore re-enable an item, which is why the providers add it first and
 * later actions only disable.
 */
using System.Threading.Tasks;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class CanSelectFilesFoldersAction : ItemActionBase
    {
        public CanSelectFilesFoldersAction(bool canSelectFiles, bool canSelectFolders)
        {
            Action = item =>
                     {
                         item.IsSelectEnabled = (canSelectFolders && item is FolderViewModel) || 
                                               (canSelectFiles && item is FileViewModel);

                         return Task.CompletedTask;
                     };
        }
    }
}
