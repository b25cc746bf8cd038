/*
 * Drops the recents folder; files and all other items always pass.
 */
using Mitero.Extensions;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class RecentsFilter : ItemFilterBase
    {
        public RecentsFilter()
        {
            Filter = item =>
                     {
                         if (item is FolderViewModel f)
                         {
                             return !f.Folder.IsRecentsFolder();
                         }

                         return true;
                     };
        }
    }
}
