/*
 * Mutable message pairing a Success flag with a ShareOptions Result.
 */
using Mitero.ShareInfo;

namespace Mitero.Wpf.Messages
{
    public class CustomShareOptionsDialogCloseMessage
    {
        public bool Success { get; set; }
        public ShareOptions Result { get; set; }
    }
}
