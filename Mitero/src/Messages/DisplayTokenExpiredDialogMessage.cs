/*
 * Carries the Outlook window type for a token-expired dialog.
 */
using Mitero;

namespace Mitero.Messages
{
    public class DisplayTokenExpiredDialogMessage
    {
        public OutlookWindowType OutlookWindowType { get; set; }
    }
}
