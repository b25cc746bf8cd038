/*
 * Declares startup, shutdown, enable and disable calls for the add-in. It also has an enabled flag
 * and events for enabling, disabling and the start of shutdown.
 */
using System;
using System.Threading.Tasks;

namespace Mitero.Services
{
    public interface ILifecycleService
    {
        event EventHandler AddinEnabled;
        event EventHandler AddinDisabled;
        event EventHandler ShutdownInitiated;
        bool AddinIsEnabled { get; }
        Task Startup();
        void Shutdown();
        void Enable();
        void Disable();
    }
}
