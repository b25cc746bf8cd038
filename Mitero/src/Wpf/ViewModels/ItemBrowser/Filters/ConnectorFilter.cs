/*
 * Drops an item when either the item itself or its endpoint URI is recognized as a connector item.
 */
using Mitero.Extensions;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class ConnectorFilter : ItemFilterBase
    {
        public ConnectorFilter()
        {
            Filter = item => !item.Item.IsConnectorItem() && !item.Item.GetEndpointUri().IsConnectorItem();
        }
    }
}
