/*
 * Carries a log message, an exception and an Outlook window type.
 */
using System;
using Mitero;

namespace Mitero.Messages
{
    public class ErrorMessage
    {
        public string LogMessage { get; set; }
        public Exception Exception { get; set; }
        public OutlookWindowType WindowType { get; set; }
    }
}
