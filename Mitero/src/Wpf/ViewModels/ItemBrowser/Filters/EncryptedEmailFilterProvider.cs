/*
 * For encrypted email, the only filter removes connector items, whatever the settings.
 */
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class EncryptedEmailFilterProvider : ItemFilterProviderBase
    {
        public EncryptedEmailFilterProvider(ItemBrowserOptions options) : base(options)
        {
            itemFilters.Add(new ConnectorFilter());
        }
    }
}
