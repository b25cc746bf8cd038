/*
 * Restricts connector content when sharing. A connector file or folder is disabled unless its
 * capabilities support connector sharing, and connector folders are always disabled with a
 * warning. Unlike the other actions, it awaits a capability lookup for each connector item, so the
 * items are handled one at a time.
 */
using ShareFile.Api.Client.Models;
using Mitero.Localization;
using Mitero.Extensions;
using Mitero.Services.Capabilities;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class SendConnectorAction : ItemActionBase
    {
        public SendConnectorAction(ICapabilityService capabilityService)
        {
            Action = async item =>
                     {
                         // connector items are being selected by default.
                         // here we check if the CS is supported and if not disable selection
                         if (item.Item.url.IsConnectorItem())
                         {
                             var capabilities = await capabilityService.GetCapabilitiesAsync(item.Item, false);

                             if (!capabilities.SupportsConnectorSharing())
                             {
                                 item.IsSelectEnabled = false;
                             }
                         }

                         if (item is FolderViewModel folder)
                         {
                             // The early return skips the warning below; selection is already off.
                             if (ConnectorGroups.IsConnector(folder.Folder.Id))
                             {
                                 item.IsSelectEnabled = false;
                                 return;
                             }

                             if (folder.Folder.GetUrl().IsConnectorItem())
                             {
                                 // This runs whatever the capability result above, so a connector
                                 // folder is blocked even where connector sharing is supported.
                                 // Only connector files depend on the capability check.
                                 item.WarningText = Localized.ConnectorShareFolderError;
                                 item.IsSelectEnabled = false;
                             }
                         }
                     };
        }
    }
} 
