/*
 * Drops symbolic links whose URL resolves to a personal cloud connector provider and keeps every
 * other item.
 */
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class PccFilter : ItemFilterBase
    {
        public PccFilter()
        {
            Filter = item =>
                     {
                         if (item.Item is SymbolicLink sym)
                         {
                             // The provider is worked out from the link URL alone, through the
                             // ShareFile client's static lookup.
                             var provider = ShareFileClient.GetProvider(sym.url);
                             return !Providers.IsPersonalCloudConnector(provider);
                         }

                         return true;
                     };
        }
    }
}
