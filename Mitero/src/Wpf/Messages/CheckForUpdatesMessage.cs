/*
 * Empty message with no payload; its type alone is the signal.
 */
namespace Mitero.Wpf.Messages
{
    public class CheckForUpdatesMessage
    {
        public CheckForUpdatesMessage()
        {
        }
    }
}
