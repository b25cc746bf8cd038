using System;

namespace Mitero.Services.Connection
{
    /// <summary>
    /// Raised when the connection to the service comes or goes.
    /// </summary>
    public class ConnectionChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}
