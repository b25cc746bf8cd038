/*
 * Carries a WPF MessageBoxResult. The parameterless constructor leaves it at its default,
 * MessageBoxResult.None, until it is set.
 */
using System.Windows;

namespace Mitero.Wpf.Messages
{
    public class MessageBoxCloseMessage
    {
        public MessageBoxCloseMessage(MessageBoxResult messageBoxResult)
        {
            MessageBoxResult = messageBoxResult;
        }

        public MessageBoxCloseMessage()
        {
        }

        public MessageBoxResult MessageBoxResult { get; set; }
    }
}
