/*
 * Empty message type; its type is its only content.
 */
using Mitero.ShareInfo;

namespace Mitero.Wpf.Messages
{
    public class CloseOptionsDialogMessage
    {
    }
}
