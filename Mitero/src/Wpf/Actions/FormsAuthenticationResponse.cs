/*
 * Holds the status and message from a forms sign-in attempt; the message may be empty or null.
 */
namespace Mitero.Wpf.Actions
{
    public class FormsAuthenticationResponse
    {
        public FormsAuthStatus Status { get; }
        public string Message { get; }

        public FormsAuthenticationResponse(FormsAuthStatus status, string message = "")
        {
            Status = status;
            Message = message;
        }
    }
}
