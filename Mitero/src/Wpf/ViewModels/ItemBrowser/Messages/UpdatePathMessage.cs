/*
 * Immutable message carrying a path string, taken from the constructor's semanticPath argument.
 */
namespace Mitero.Wpf.ViewModels.ItemBrowser.Messages
{
    internal class UpdatePathMessage
    {
        public string Path { get; }

        public UpdatePathMessage(string semanticPath)
        {
            Path = semanticPath;
        }
    }
}
