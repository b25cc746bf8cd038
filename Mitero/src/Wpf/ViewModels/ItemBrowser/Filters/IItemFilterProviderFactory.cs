using Mitero.Wpf.Models;
using System.Diagnostics.CodeAnalysis;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Filters
{
    /// <summary>
    /// Defines an interface to an item filter provider.
    /// </summary>
    /// <remarks>
    /// Item filter providers, "filter" the list of items manually added by
    /// the user based on their intended use.  For example, if someone
    /// wants to create a share, it does not make sense to include
    /// "Folders" in the list of items to share, as the API says we do
    /// not support sharing folders.  In this case, folders are filtered
    /// by the item filter provider (e.g. share item explorer invokes this),
    /// so the user does not have to wait until the ItemValidator asynchronously
    /// determines the item cannot be shared.
    /// </remarks>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Injection Requirement")]
    internal interface IItemFilterProviderFactory
    {
        /// <summary>
        /// Gets an item filter provider
        /// </summary>
        /// <param name="options">Initialization parameters for filters.</param>
        /// <returns>Item Filter Provider</returns>
        ItemFilterProviderBase GetProvider(ItemBrowserOptions options);
    }
}
