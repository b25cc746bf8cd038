/*
 * Adjusts top-level folders only and always clears their warning text. By default it hides their
 * select box. With allowSelection it keeps the box visible but disables it for the all-shared and
 * favorites folders.
 */
using System.Threading.Tasks;
using Mitero.Extensions;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class TopLevelFolderAction : ItemActionBase
    {
        public TopLevelFolderAction(bool allowSelection = false)
        {
            Action = item =>
                     {
                         if (item is FolderViewModel folder)
                         {
                             if (folder.IsTopLevelFolder)
                             {
                                 // Clearing here drops warnings set by earlier actions in the
                                 // stack, which is why the providers add this action last.
                                 folder.WarningText = null;

                                 if (allowSelection)
                                 {
                                     if (folder.Folder.IsAllShared() || folder.Folder.IsFavoritesFolder())
                                     {
                                         folder.IsSelectEnabled = false;
                                     }
                                 }
                                 else
                                 {
                                     folder.IsSelectVisible = false;
                                 }
                             }
                         }

                         return Task.CompletedTask;
                     };
        }
    }
}
