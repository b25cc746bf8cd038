using Mitero.ShareInfo;
using Mitero.Wpf.Models;
using ShareFile.Api.Client.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mitero.Wpf.ViewModels.ItemBrowser
{
    /// <summary>
    /// Item browser state; call ResetAsync before reading Result or ShareOptions, since options set
    /// its behaviour.
    /// </summary>
    public interface IItemBrowserViewModel
    {
        /// <summary>
        /// Gets the selected items.
        /// </summary>
        IEnumerable<Item> Result { get; }
        
        /// <summary>
        /// Options built around the user selected items
        /// </summary>
        ShareOptions ShareOptions { get; }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        /// <param name="options">Default behavior of the user interface.</param>
        Task ResetAsync(ItemBrowserOptions options);
    }
}
