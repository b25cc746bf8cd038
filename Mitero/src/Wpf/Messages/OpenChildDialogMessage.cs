/*
 * Immutable message carrying a WPF UserControl view and a title string, both stored exactly as
 * given.
 */
using System.Windows.Controls;

namespace Mitero.Wpf.Messages
{
    public class OpenChildDialogMessage
    {
        public OpenChildDialogMessage(UserControl view, string title)
        {
            View = view;
            Title = title;
        }

        public UserControl View { get; }
        public string Title { get; }
    }
}
