/*
 * Message with a required text and an optional Title that defaults to null. Both stay settable
 * afterward.
 */
namespace Mitero.Wpf.Messages
{
    public class ValidationErrorMessage
    {
        public ValidationErrorMessage(string message, string title = null)
        {
            Message = message;
            Title = title;
        }

        public string Message { get; set; }
        public string Title { get; set; }
    }
}
