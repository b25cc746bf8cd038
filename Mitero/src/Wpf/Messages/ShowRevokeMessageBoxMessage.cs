/*
 * Immutable message carrying a single message string, set at construction.
 */
namespace Mitero.Wpf.Messages
{
    public class ShowRevokeMessageBoxMessage
    {
        public ShowRevokeMessageBoxMessage(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
