/*
 * Limits which connector folders can be picked as save targets. A folder whose id ConnectorGroups
 * reports as a connector is always blocked. A connector symbolic link is blocked unless it is a
 * personal cloud connector item or a favorited connector item.
 */
using System.Threading.Tasks;
using Mitero.Extensions;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class SaveConnectorAction : ItemActionBase
    {
        public SaveConnectorAction()
        {
            Action = item =>
                     {
                         if (item is FolderViewModel folder)
                         {
                             if (ConnectorGroups.IsConnector(folder.Folder.Id))
                             {
                                 item.IsSelectEnabled = false;
                                 // The early return skips the URL checks below, since selection is
                                 // already off.
                                 return Task.CompletedTask;
                             }

                             if (folder.Folder.GetUrl().IsConnectorItem())
                             {
                                 // Connector folders that are not symbolic links stay selectable.
                                 if (folder.Folder is SymbolicLink && !folder.Folder.GetUrl().IsPersonalCloudConnectorItem() && !folder.Folder.IsFavoritedConnectorItem())
                                 {
                                     item.IsSelectEnabled = false;
                                 }
                             }
                         }

                         return Task.CompletedTask;
                     };
        }
    }
}
