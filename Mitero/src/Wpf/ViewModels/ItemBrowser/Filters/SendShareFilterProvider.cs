/*
 * Removes connector items when connector sharing is disabled, and personal cloud connector links
 * when that preference is off or unset. With both enabled, nothing is filtered.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class SendShareFilterProvider : ItemFilterProviderBase
    {
        public SendShareFilterProvider(ItemBrowserOptions options) : base(options)
        {
            if (!settingsProvider.ShareFileSettings.ConnectorSharingEnabled)
            {
                itemFilters.Add(new ConnectorFilter());
            }

            if (!settingsProvider.ShareFileSettings.Account.Preferences.EnablePersonalCloudConnectors.GetValueOrDefault())
            {
                itemFilters.Add(new PccFilter());
            }
        }
    }
}
