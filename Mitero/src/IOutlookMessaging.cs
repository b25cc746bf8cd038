/*
 * Sends a message picked by integer id; nothing else is passed.
 */
using Microsoft.Office.Interop.Outlook;

namespace Mitero
{
    public interface IOutlookMessaging
    {
        void SendMessage(int id);
    }
}
