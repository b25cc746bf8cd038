/*
 * Empty message type; its type is its only content.
 */
namespace Mitero.Wpf.Messages
{
    public class DialogCloseMessage
    {
    }
}
