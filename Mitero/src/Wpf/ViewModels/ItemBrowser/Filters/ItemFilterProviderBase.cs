/*
 * Holds an ordered filter list that a derived provider fills in its constructor, and chains every
 * filter over a copy of the items. Settings are fetched from the service locator before a derived
 * constructor runs, so those constructors can read them when choosing filters.
 */
using System.Collections.Generic;
using System.Linq;
using Mitero.Services;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal abstract class ItemFilterProviderBase
    {
        protected readonly ISettingsProvider settingsProvider;
        protected readonly ItemBrowserOptions options;

        public IEnumerable<ItemFilterBase> Filters => itemFilters.AsReadOnly();

        protected readonly List<ItemFilterBase> itemFilters = new List<ItemFilterBase>();

        protected ItemFilterProviderBase(ItemBrowserOptions options)
        {
            this.options = options;
            settingsProvider = ServiceLocator.Current.GetInstance<ISettingsProvider>();
        }

        /// <summary>
        /// Applies all added filters to a list of items (IItemViewModel)
        /// The filters are applied synchronously 
        /// </summary>
        public virtual IEnumerable<IItemViewModel> ApplyFilters(IEnumerable<IItemViewModel> items)
        {
            // ToList copies the input once, but the chained Where calls stay lazy. Each
            // enumeration of the result reruns the filters in order, and each item stops at the
            // first filter that rejects it.
            var result = items.ToList() as IEnumerable<IItemViewModel>;

            itemFilters.ForEach(f => { result = f.ApplyTo(result); });

            return result;
        }
    }
}
