using ShareFile.Api.Client.Models;
using System.Windows.Input;

namespace Mitero.Wpf.ViewModels.ItemBrowser
{
    /// <summary>
    /// Represents an item view.
    /// </summary>
    public interface IItemViewModel
    {
        /// <summary>
        /// Gets the name of the item.
        /// </summary>
        /// <remarks>
        /// Note that the stream provider will strip out the namespace
        /// from the item name, leaving the file name.  To access the
        /// fully qualified name, use <see cref="Item"/> and access
        /// <see cref="Item.FullName" />.
        /// </remarks>
        string Name { get; }

        /// <summary>
        /// Gets the size of items.
        /// </summary>
        string Size { get; }

        /// <summary>
        /// Gets or sets whether the select button (checkbox field) is enabled.
        /// </summary>
        /// <remarks>
        /// When disabled, the check box appears unchecked.  When true and <see cref="IsSelectVisible"/>
        /// is false, <see cref="IsSelected"/> can control whether the view model is included in the selected items.
        /// </remarks>
        bool IsSelectEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether the item has been selected for 
        /// modification.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets whether the select check box should be visible next to the item.
        /// </summary>
        bool IsSelectVisible { get; set; }

        /// <summary>
        /// Gets or sets whether the item browser is busy retrieving information about
        /// the item
        /// </summary>
        bool IsBusy { get; set; }

        /// <summary>
        /// Gets whether an item-specific warning should appear with the item row
        /// </summary>
        bool ShowWarning { get; }

        /// <summary>
        /// Gets the warning text that should appear in a warning message
        /// </summary>
        string WarningText { get; set; }

        /// <summary>
        /// Gets the item details.
        /// </summary>
        Item Item { get; }

        /// <summary>
        /// Gets the command executed when an item is selected (e.g. toggles checkbox)
        /// </summary>
        ICommand SelectCommand { get; }
    }
}
