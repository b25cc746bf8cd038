/*
 * Message carrying a string that can only be set from inside the class.
 */
namespace Mitero.Wpf.Messages
{
    public class ShowViewOnlyWarningDialogMessage
    {
        public ShowViewOnlyWarningDialogMessage(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
