/*
 * Declares a connection check, a re-evaluation call and an event raised when the connection
 * changes.
 */
using System;

namespace Mitero.Services.Connection
{
    public interface IConnectionService
    {
        event EventHandler<ConnectionChangedEventArgs> ConnectionChanged;
        bool IsConnected();
        void EvaluateConnectionState();
    }
}
