using ShareFile.Api.Client.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Validators
{
    /// <summary>
    /// Applies asynchronous validations against a list of items (e.g. lazy loading
    /// sourced data that cannot be determined otherwise).
    /// </summary>
    interface ISelectedItemsValidator
    {
        /// <summary>
        /// Asynchronously validates selected items.
        /// </summary>
        /// <param name="items">Object items to validate.</param>
        Task<ValidationResult> ApplyValidationsAsync(IEnumerable<Item> items);
    }
}
