using Mitero.Wpf.Models;
using System.Diagnostics.CodeAnalysis;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    /// <summary>
    /// Defines the interface to an item action provider.
    /// </summary>
    /// <remarks>
    /// Item action providers build the list of available actions that the
    /// user can take for a specified item.  For example, if they request
    /// a share for items in a specified folder, the context menu should
    /// have a, "create share" menu option, but will not have a "copy to" option.
    /// When copying a file from one ShareFile account to another, both options are enabled.
    /// </remarks>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces", Justification = "Injection Requirement")]
    internal interface IItemActionProviderFactory
    {
        /// <summary>
        /// Gets an item action provider
        /// </summary>
        /// <param name="options">Initialization parameters for actions.</param>
        /// <returns>Item Action Provider</returns>
        ItemActionProviderBase GetProvider(ItemBrowserOptions options);
    }
}
