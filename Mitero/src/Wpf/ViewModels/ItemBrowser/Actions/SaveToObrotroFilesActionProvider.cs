/*
 * Configures the item browser for saving into a files location by registering four item actions,
 * in order, on the base provider's action list.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class SaveToObrotroFilesActionProvider : ItemActionProviderBase
    {
        public SaveToObrotroFilesActionProvider(ItemBrowserOptions options)
            : base(options)
        {
            itemActions.Add(new CanSelectFilesFoldersAction(false, true));
            itemActions.Add(new SaveConnectorAction());
            itemActions.Add(new CanUploadAction());
            itemActions.Add(new TopLevelFolderAction(true));
        }
    }
}
