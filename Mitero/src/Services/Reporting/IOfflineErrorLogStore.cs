using System.Collections.Generic;

namespace Mitero.Services.Reporting
{
    /// <summary>
    /// Holds messages while offline. Reading them empties the store, so each message is returned
    /// only once.
    /// </summary>
    public interface IOfflineErrorLogStore<T>
    {
        /// <summary>
        /// adds a message to the offline logs
        /// </summary>
        void Queue(T message);

        /// <summary>
        /// Get the offline logs and removes them from the store
        /// </summary>
        IEnumerable<T> GetOfflineMessages();
    }
}
