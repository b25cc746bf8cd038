/*
 * Immutable message carrying one item view model, set once at construction.
 */
namespace Mitero.Wpf.ViewModels.ItemBrowser.Messages
{
    internal class SelectMessage
    {
        public IItemViewModel Item { get; }

        public SelectMessage(IItemViewModel item)
        {
            Item = item;
        }
    }
}
