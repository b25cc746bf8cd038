/*
 * Sets the item browser filters used when saving into a files location, adding PccFilter depending
 * on an account preference.
 */
using Mitero.Services;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class SaveToObrotroFilesFilterProvider : ItemFilterProviderBase
    {
        public SaveToObrotroFilesFilterProvider(ItemBrowserOptions options)
            : base(options)
        {
            itemFilters.Add(new FoldersOnlyFilter());
            itemFilters.Add(new BundleFilter());
            itemFilters.Add(new RecentsFilter());

            // The ! applies to the nullable flag before ??, so a null preference gives true.
            // PccFilter is therefore added when the flag is false or unset, and left out only when
            // it is true.
            if (!settingsProvider.ShareFileSettings.Account.Preferences.EnablePersonalCloudConnectors ?? true)
            {
                itemFilters.Add(new PccFilter());
            }
        }
    }
}
