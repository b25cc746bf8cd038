/*
 * Blocks any item whose provider differs from the given one, compared without regard to case, and
 * sets a multiple-zones warning; top-level folders are skipped.
 */
using System.Threading.Tasks;
using Mitero.Extensions;
using Mitero.Localization;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class ProviderAction : ItemActionBase
    {
        public ProviderAction(string provider, bool isEncryptedEmailMessage = false)
        {
            Action = item =>
                     {
                         if (item is FolderViewModel fvm)
                         {
                             // The early return leaves top-level folders exactly as earlier
                             // actions set them, so a different provider never blocks them here.
                             if (fvm.IsTopLevelFolder)
                             {
                                 return Task.CompletedTask;
                             }
                         }

                         if (!string.Equals(provider, item.Item.GetProvider(), System.StringComparison.InvariantCultureIgnoreCase))
                         {
                             item.IsSelectEnabled = false;
                             // The flag only picks the message: the encrypted-email wording when
                             // true, the plain multiple-zones wording otherwise.
                             item.WarningText = isEncryptedEmailMessage ? Localized.EEAndFilesMultipleZonesWarning : Localized.FilesInMultipleZones;
                         }

                         return Task.CompletedTask;
                     };
        }
    }
}
