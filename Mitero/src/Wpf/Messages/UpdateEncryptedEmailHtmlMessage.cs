/*
 * Immutable message carrying an HTML string, stored as given at construction.
 */
namespace Mitero.Wpf.Messages
{
    public class UpdateEncryptedEmailHtmlMessage
    {
        public UpdateEncryptedEmailHtmlMessage(string messageHtml)
        {
            MessageHtml = messageHtml;
        }

        public string MessageHtml { get; }
    }
}
