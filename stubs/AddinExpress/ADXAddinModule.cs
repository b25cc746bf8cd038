// Host stand-in for Add-in Express's add-in module (AddinExpress.MSO.ADXAddinModule): the base class of
// the add-in's module. A host creates the module, then calls RaiseStartup(outlook) as Add-in Express does
// once Outlook has loaded the add-in, and RaiseShutdown() when Outlook closes.
using System;
using System.ComponentModel;
using System.Threading;

namespace AddinExpress.MSO
{
    public delegate void ADXSendMessage_EventHandler(object sender, ADXSendMessageEventArgs e);

    public class ADXSendMessageEventArgs : EventArgs
    {
        public ADXSendMessageEventArgs(int message)
        {
            Message = message;
        }

        public int Message { get; }
    }

    public class ADXCancelEventArgs : CancelEventArgs
    {
    }

    public class ADXAddinModule : Component
    {
        // Where SendMessage posts to: the thread that created the module, as Add-in Express posts to its
        // window on Outlook's main thread. Without one the message is handled at once on the caller's thread.
        private readonly SynchronizationContext context;

        public ADXAddinModule()
        {
            CurrentInstance = this;
            context = SynchronizationContext.Current;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        /// <summary>The host's application object (Outlook's Application); null before start-up.</summary>
        public object HostApplication { get; private set; }

        public event EventHandler AddinStartupComplete;
        public event EventHandler AddinBeginShutdown;
        public event ADXSendMessage_EventHandler OnSendMessage;

        internal event Action HostConnected;

        /// <summary>Posts <paramref name="message"/>; OnSendMessage is raised with it on the module's thread.</summary>
        public void SendMessage(int message)
        {
            if (context == null)
            {
                RaiseSendMessage(message);
            }
            else
            {
                context.Post(_ => RaiseSendMessage(message), null);
            }
        }

        /// <summary>For a host: connects the module to <paramref name="hostApplication"/> and raises AddinStartupComplete.</summary>
        public void RaiseStartup(object hostApplication)
        {
            HostApplication = hostApplication;
            HostConnected?.Invoke();
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>For a host: raises AddinBeginShutdown.</summary>
        public void RaiseShutdown() => AddinBeginShutdown?.Invoke(this, EventArgs.Empty);

        private void RaiseSendMessage(int message) => OnSendMessage?.Invoke(this, new ADXSendMessageEventArgs(message));
    }
}
