/*
 * For saving, allows only folders, then blocks connector folders that fail the connector rules and
 * folders without upload rights, and finally keeps top-level folders selectable except the
 * all-shared and favorites folders.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class SaveToShareFileActionProvider : ItemActionProviderBase
    {
        public SaveToShareFileActionProvider(ItemBrowserOptions options) : base(options)
        {
            itemActions.Add(new CanSelectFilesFoldersAction(canSelectFiles: false, canSelectFolders: true));
            itemActions.Add(new SaveConnectorAction());
            itemActions.Add(new CanUploadAction());
            itemActions.Add(new TopLevelFolderAction(allowSelection: true));
        }
    }
}
