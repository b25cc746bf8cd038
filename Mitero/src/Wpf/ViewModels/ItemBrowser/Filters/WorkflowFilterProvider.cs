/*
 * For workflows, drops connector items and bundle folders and keeps everything else.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class WorkflowFilterProvider : ItemFilterProviderBase
    {
        public WorkflowFilterProvider(ItemBrowserOptions options) : base(options)
        {
            itemFilters.Add(new ConnectorFilter());
            itemFilters.Add(new BundleFilter());
        }
    }
}
