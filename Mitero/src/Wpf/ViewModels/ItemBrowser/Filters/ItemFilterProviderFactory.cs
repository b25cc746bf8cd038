/*
 * Maps the browser usage to a fresh filter provider. Each provider reads the settings when it is
 * built, so its filters reflect the settings at that moment.
 */
using System;
using Mitero.Services;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal class ItemFilterProviderFactory : IItemFilterProviderFactory
    {
        public ItemFilterProviderBase GetProvider(ItemBrowserOptions options)
        {
            // Any usage value without an arm throws ArgumentException naming the value.
            return options.ItemBrowserUsage switch
            {
                ItemBrowserUsage.SendShare => new SendShareFilterProvider(options),
                ItemBrowserUsage.EncryptedEmail => new EncryptedEmailFilterProvider(options),
                ItemBrowserUsage.Workflow => new WorkflowFilterProvider(options),
                ItemBrowserUsage.RequestShare => new RequestShareFilterProvider(options),
                ItemBrowserUsage.SaveToFolder => new SaveToShareFileFilterProvider(options),
                _ => throw new ArgumentException("Unexpected value: " + options.ItemBrowserUsage)
            };
        }
    }
}
