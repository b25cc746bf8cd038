/*
 * Immutable message carrying the WhatsNewDialogMode value given at construction.
 */
using Mitero.Wpf.ViewModels.WhatsNew;

namespace Mitero.Wpf.Messages
{
    public class WhatsNewDialogUpdateMessage
    {
        public WhatsNewDialogUpdateMessage(WhatsNewDialogMode dialogMode)
        {
            DialogMode = dialogMode;
        }

        public WhatsNewDialogMode DialogMode { get; }
    }
}
