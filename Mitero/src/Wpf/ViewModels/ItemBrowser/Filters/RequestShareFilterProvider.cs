/*
 * For request shares, keeps only folders that are not connector items, bundles or the recents
 * folder; the filters run in this order.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class RequestShareFilterProvider : ItemFilterProviderBase
    {
        public RequestShareFilterProvider(ItemBrowserOptions options) : base(options)
        {
            itemFilters.Add(new FoldersOnlyFilter());
            itemFilters.Add(new ConnectorFilter());
            itemFilters.Add(new BundleFilter());
            itemFilters.Add(new RecentsFilter());
        }
    }
}
