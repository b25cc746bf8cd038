using System.Collections.Generic;
using System.Threading.Tasks;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    /// <summary>
    /// Base class for all ItemBrowser action providers.
    /// Action providers, have a different stack of actions to apply on an item viewmodel
    /// Each action is based on the ItemActionBase class, that holds a func that is called with each item in additem
    /// </summary>
    internal abstract class ItemActionProviderBase
    {
        protected ItemBrowserOptions Options { get; }

        public IEnumerable<ItemActionBase> Actions => itemActions.AsReadOnly();

        protected readonly List<ItemActionBase> itemActions = new List<ItemActionBase>();

        protected ItemActionProviderBase(ItemBrowserOptions options)
        {
            Options = options;
        }

        /// <summary>
        /// Iterates the itemActions and calls them, one after another with each item
        /// The actions are considered synchronous, at period
        /// </summary>
        public virtual async Task ApplyActionsAsync(IEnumerable<IItemViewModel> items)
        {
            foreach (var actionBase in itemActions)
            {
                await actionBase.InvokeAsync(items);
            }
        }
    }
}
