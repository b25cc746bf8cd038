/*
 * Builds the send-share action stack in a fixed order. Optional zone and provider checks come
 * first, then connector checks, then archiving checks only for archive accounts, then virus,
 * send-permission and top-level folder checks.
 */
using Mitero.Services;
using Mitero.Services.Capabilities;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class SendShareActionProvider : ItemActionProviderBase
    {
        public SendShareActionProvider(ItemBrowserOptions options, ISettingsProvider settingsProvider, ICapabilityService capabilityService) : base(options)
        {
            if (!string.IsNullOrWhiteSpace(options.ZoneId))
            {
                itemActions.Add(new ZoneAction(options.ZoneId));
            }

            if (!string.IsNullOrWhiteSpace(options.Provider))
            {
                itemActions.Add(new ProviderAction(options.Provider));
            }
            
            itemActions.Add(new SendConnectorAction(capabilityService));
            
            if (settingsProvider.ShareFileSettings.IsArchiveAccount)
            {
                itemActions.Add(new ArchivingAction());
            }

            itemActions.Add(new VirusAction(settingsProvider.ShareFileSettings.VirusStrictness));
            itemActions.Add(new CanSendAction());
            // Kept last so that top-level folders end with no warning and a hidden select box,
            // whatever earlier actions set.
            itemActions.Add(new TopLevelFolderAction());
        }
    }
} 
