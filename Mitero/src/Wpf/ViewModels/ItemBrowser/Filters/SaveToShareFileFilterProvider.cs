/*
 * Keeps folders that are not bundles or the recents folder. It also drops personal cloud connector
 * links when the account preference is off or unset, since GetValueOrDefault turns null into
 * false.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class SaveToShareFileFilterProvider : ItemFilterProviderBase
    {
        public SaveToShareFileFilterProvider(ItemBrowserOptions options) : base(options)
        {
            itemFilters.Add(new FoldersOnlyFilter());
            itemFilters.Add(new BundleFilter());
            itemFilters.Add(new RecentsFilter());

            if (!settingsProvider.ShareFileSettings.Account.Preferences.EnablePersonalCloudConnectors.GetValueOrDefault())
            {
                itemFilters.Add(new PccFilter());
            }
        }
    }
}
