using System.Diagnostics.CodeAnalysis;
using System.Security;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Services
{
    /// <summary>
    /// Register and Unregister come in pairs. Unregister undoes what Register attached.
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// Registers the message listeners.
        /// </summary>
        void RegisterMessageListeners();

        /// <summary>
        /// Unregisters the message listeners.
        /// </summary>
        void UnregisterMessageListeners();
    }
}
