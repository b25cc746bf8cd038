/*
 * Marks a folder as not selectable, with an archiving warning, when its permitted operations are
 * known and lack the archive flag. Files, symbolic links and folders with no operations value are
 * left as earlier actions set them.
 */
using System.Threading.Tasks;
using Mitero.Localization;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class ArchivingAction : ItemActionBase
    {
        public ArchivingAction()
        {
            Action = item =>
                     {
                         if (item is FolderViewModel folder)
                         {
                             if (folder.Folder is not SymbolicLink)
                             {
                                 // A null value means the permissions are unknown, so nothing is
                                 // changed rather than blocking the folder.
                                 if (folder.Folder.ItemOperations.Enum.HasValue)
                                 {
                                     if (!folder.Folder.ItemOperations.Enum.Value.HasFlag(ItemOperations.Archive))
                                     {
                                         folder.IsSelectEnabled = false;
                                         folder.WarningText = Localized.Archiving_Error;
                                     }
                                 }
                             }
                         }

                         return Task.CompletedTask;
                     };
        }
    }
}
