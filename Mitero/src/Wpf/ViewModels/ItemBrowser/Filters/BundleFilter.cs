/*
 * Keeps every file and every folder that has no bundle. It drops bundle folders and any item that
 * is neither a file nor a folder view model.
 */
using Mitero.Extensions;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class BundleFilter : ItemFilterBase
    {
        public BundleFilter()
        {
            Filter = item =>
                     {
                         if (item is FileViewModel)
                         {
                             return true;
                         }

                         if (item is FolderViewModel folderViewModel)
                         {
                             return folderViewModel.Folder.Bundle is null;
                         }

                         return false;
                     };
        }
    }
}
