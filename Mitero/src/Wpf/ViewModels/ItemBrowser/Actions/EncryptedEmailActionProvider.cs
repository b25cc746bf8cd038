/*
 * Builds the encrypted-email action stack. Zone and provider checks are added only when the
 * options carry a non-blank value; then virus, send-permission and top-level folder checks follow,
 * run in this order over every item.
 */
using Mitero.Services;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class EncryptedEmailActionProvider : ItemActionProviderBase
    {
        public EncryptedEmailActionProvider(ItemBrowserOptions options, ISettingsProvider settingsProvider) : base(options)
        {
            if (!string.IsNullOrWhiteSpace(options.ZoneId))
            {
                itemActions.Add(new ZoneAction(options.ZoneId, isEncryptedEmailMessage: true));
            }

            if (!string.IsNullOrWhiteSpace(options.Provider))
            {
                itemActions.Add(new ProviderAction(options.Provider, isEncryptedEmailMessage: true));
            }

            itemActions.Add(new VirusAction(settingsProvider.ShareFileSettings.VirusStrictness));
            itemActions.Add(new CanSendAction());
            // Added last so that top-level folders lose any warning set by earlier actions.
            itemActions.Add(new TopLevelFolderAction());
        }
    }
}
