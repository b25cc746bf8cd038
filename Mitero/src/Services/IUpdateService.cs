using System.Threading.Tasks;
using System.Windows.Forms;

namespace Mitero.Services
{
    /// <summary>
    /// StartUpdateLoop and StopUpdateLoop bracket the periodic update checks.
    /// </summary>
    public interface IUpdateService
    {
        void StartUpdateLoop();

        void StopUpdateLoop();

        /// <summary>
        /// Check if an installer with a later version is available. If so, notify the user, otherwise do nothing.
        /// </summary>
        Task CheckForUpdatesAsync(IWin32Window parent);

        /// <summary>
        /// Gets a value indicating whether or not we're allowed to update the plugin given the current running environment.
        /// </summary>
        bool UpdateAllowed { get; }
    }
}
