/*
 * Message carrying one settable flag, EnableButton, first given at construction.
 */
namespace Mitero.Wpf.Messages
{
    public class RequestFilesOkEnabledMessage
    {
        public RequestFilesOkEnabledMessage(bool enableButton)
        {
            EnableButton = enableButton;
        }

        public bool EnableButton { get; set; }
    }
}
