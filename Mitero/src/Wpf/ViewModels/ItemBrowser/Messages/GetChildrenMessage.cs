/*
 * Immutable message carrying a single folder view model, set once at construction.
 */
namespace Mitero.Wpf.ViewModels.ItemBrowser.Messages
{
    internal class GetChildrenMessage
    {
        public FolderViewModel Folder { get; }

        public GetChildrenMessage(FolderViewModel folder)
        {
            Folder = folder;
        }
    }
}
