/*
 * Blocks any item whose zone id differs from the given one, compared without regard to case, and
 * sets a multiple-zones warning.
 */
using System.Threading.Tasks;
using Mitero.Localization;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class ZoneAction : ItemActionBase
    {
        public ZoneAction(string zoneId, bool isEncryptedEmailMessage = false)
        {
            Action = item =>
                     {
                         // An item with no zone gives a null id, which never equals the non-blank
                         // zone id the providers pass in, so such items are blocked.
                         if (!string.Equals(zoneId, item.Item.Zone?.Id, System.StringComparison.InvariantCultureIgnoreCase))
                         {
                             item.IsSelectEnabled = false;
                             item.WarningText = isEncryptedEmailMessage ? Localized.EEAndFilesMultipleZonesWarning : Localized.FilesInMultipleZones;
                         }

                         return Task.CompletedTask;
                     };
        }
    }
} 
