/*
 * Blocks folders whose info forbids uploading and shows an upload-permission warning; files are
 * left as they are.
 */
using System.Threading.Tasks;
using Mitero.Localization;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class CanUploadAction : ItemActionBase
    {
        public CanUploadAction()
        {
            Action = item =>
                     {
                         if (item is FolderViewModel folderViewModel)
                         {
                             // Info being null, or CanUpload being true or null, makes this
                             // compare false, so only an explicit false disables the folder.
                             if (folderViewModel.Folder.Info?.CanUpload == false)
                             {
                                 item.IsSelectEnabled = false;
                                 item.WarningText = Localized.UploadPermissionError;
                             }
                         }

                         return Task.CompletedTask;
                     };
        }
    }
}
