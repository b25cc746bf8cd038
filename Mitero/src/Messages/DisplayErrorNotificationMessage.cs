/*
 * Carries a user-facing message, a support message and an Outlook window type.
 */
using Mitero;

namespace Mitero.Messages
{
    public class DisplayErrorNotificationMessage
    {
        public string UserMessage { get; set; }
        public string SupportMessage { get; set; }
        public OutlookWindowType Window { get; set; }
    }
}
