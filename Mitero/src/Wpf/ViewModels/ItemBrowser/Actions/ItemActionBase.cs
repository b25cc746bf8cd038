using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    /// <summary>
    /// Base class for ItemActions
    /// It also holds the lambda action, which is defined on each derived class
    /// </summary>
    internal class ItemActionBase
    {
        /// <summary>
        /// Set by each derived constructor; a null Action throws on the first item.
        /// </summary>
        protected System.Func<IItemViewModel, Task> Action;

        /// <summary>
        /// Awaits items one at a time, so an asynchronous action never overlaps itself.
        /// </summary>
        public async Task InvokeAsync(IEnumerable<IItemViewModel> items)
        {
            foreach (var item in items)
            {
                await Action(item);
            }
        }
    }
}
