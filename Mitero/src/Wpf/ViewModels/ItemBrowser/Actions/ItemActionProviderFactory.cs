/*
 * Maps the browser usage in the options to a new action provider and passes each provider only the
 * services its constructor takes. Every call builds a fresh provider whose action list is fixed at
 * construction from the options and the current settings.
 */
using System;
using Mitero.Services;
using Mitero.Services.Capabilities;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class ItemActionProviderFactory : IItemActionProviderFactory
    {
        private readonly ISettingsProvider settingsProvider;
        private readonly ICapabilityService capabilityService;

        public ItemActionProviderFactory(ISettingsProvider settingsProvider, ICapabilityService capabilityService)
        {
            this.settingsProvider = settingsProvider;
            this.capabilityService = capabilityService;
        }
        
        public ItemActionProviderBase GetProvider(ItemBrowserOptions options)
        {
            // Any usage value without an arm, including a newly added enum member, throws
            // ArgumentException naming the value, so each new usage needs a provider here.
            return options.ItemBrowserUsage switch
            {
                ItemBrowserUsage.SendShare => new SendShareActionProvider(options, settingsProvider, capabilityService),
                ItemBrowserUsage.EncryptedEmail => new EncryptedEmailActionProvider(options, settingsProvider),
                ItemBrowserUsage.Workflow => new WorkflowActionProvider(options, settingsProvider),
                ItemBrowserUsage.RequestShare => new RequestShareActionProvider(options),
                ItemBrowserUsage.SaveToFolder => new SaveToShareFileActionProvider(options),
                _ => throw new ArgumentException("Unexpected value: " + options.ItemBrowserUsage)
            };
        }
    }
} 
