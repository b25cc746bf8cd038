using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Mail
{
    /// <summary>
    /// SMTP addresses of a message's recipients by recipient type, each list in the order the
    /// recipients were added.
    /// </summary>
    public class RecipientsByType
    {
        public List<string> ToRecipients { get; } = new List<string>();
        public List<string> CcRecipients { get; } = new List<string>();
        public List<string> BccRecipients { get; } = new List<string>();

        /// <summary>
        /// To, then Cc, then Bcc; an address listed under several types appears once.
        /// </summary>
        public List<string> AllRecipients => ToRecipients.Concat(CcRecipients).Concat(BccRecipients)
            .Distinct(System.StringComparer.OrdinalIgnoreCase).ToList();

        /// <summary>
        /// The type is Outlook's Recipient.Type (an OlMailRecipientType value). Empty addresses and
        /// other types (such as originator) are skipped.
        /// </summary>
        public void Add(string smtpAddress, int type)
        {
            if (string.IsNullOrWhiteSpace(smtpAddress))
            {
                return;
            }

            switch ((OlMailRecipientType)type)
            {
                case OlMailRecipientType.olTo:
                    ToRecipients.Add(smtpAddress);
                    break;
                case OlMailRecipientType.olCC:
                    CcRecipients.Add(smtpAddress);
                    break;
                case OlMailRecipientType.olBCC:
                    BccRecipients.Add(smtpAddress);
                    break;
            }
        }
    }
}
