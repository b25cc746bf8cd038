/*
 * Holds a predicate that derived filters assign in their constructors. ApplyTo returns a lazy
 * Where, so the predicate runs only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    internal abstract class ItemFilterBase
    {
        public Func<IItemViewModel, bool> Filter { get; protected set; }

        public IEnumerable<IItemViewModel> ApplyTo(IEnumerable<IItemViewModel> items)
        {
            return items.Where(Filter);
        }
    }
}
