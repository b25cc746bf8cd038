/*
 * Declares login and logout, with state flags for being logged in online, offline or at all.
 * Events mark the start and finish of each of login and logout.
 */
using System;
using System.Threading.Tasks;

namespace Mitero.Services
{
    public interface ILoginService
    {
        bool LoggedIn { get; }
        bool LoggedInOnline { get; }
        bool LoggedInOffline { get; }
        event EventHandler LoginStarted;
        event EventHandler<LoginFinishedEventArgs> LoginFinished;
        event EventHandler<LogoutStartedEventArgs> LogoutStarted;
        event EventHandler LogoutFinished;

        /// <returns>True for success, false otherwise</returns>
        Task<bool> LogIn();
        void LogOut(bool userInitiated = false);

    }
}
