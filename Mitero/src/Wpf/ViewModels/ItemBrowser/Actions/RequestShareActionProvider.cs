/*
 * For request shares, allows only folders, then blocks folders without upload permission, then
 * keeps top-level folders selectable except the all-shared and favorites folders.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class RequestShareActionProvider : ItemActionProviderBase
    {
        public RequestShareActionProvider(ItemBrowserOptions options) : base(options)
        {
            itemActions.Add(new CanSelectFilesFoldersAction(canSelectFiles: false, canSelectFolders: true));
            itemActions.Add(new CanUploadAction());
            itemActions.Add(new TopLevelFolderAction(allowSelection: true));
        }
    }
}
