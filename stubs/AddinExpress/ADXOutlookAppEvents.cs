// Host stand-in for Add-in Express's Outlook application events (AddinExpress.MSO.ADXOutlookAppEvents):
// Outlook's item-send, explorer and inspector events in one place. Connected when the module starts to
// the in-memory Outlook (Microsoft.Office.Interop.Outlook.InMemory), whose calls raise them.
using System;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook.InMemory;

namespace AddinExpress.MSO
{
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);

    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public delegate void ADXOlInspector_EventHandler(object sender, object inspector);

    public delegate void ADXOlItem_EventHandler(object sender, object itemObject);

    public class ADXOlItemSendEventArgs : CancelEventArgs
    {
        public ADXOlItemSendEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class ADXOutlookAppEvents : Component
    {
        private readonly ADXAddinModule module;

        public ADXOutlookAppEvents(ADXAddinModule module)
        {
            this.module = module;
            if (module.HostApplication == null)
            {
                module.HostConnected += Connect;
            }
            else
            {
                Connect();
            }
        }

        public event ADXOlItemSend_EventHandler ItemSend;
        public event ADXOlExplorer_EventHandler NewExplorer;
        public event ADXOlExplorer_EventHandler ExplorerClose;
        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;
        /// <summary>An inline response opened in an explorer; the argument is the mail item.</summary>
        public event ADXOlItem_EventHandler ExplorerInlineResponse;
        public event ADXOlExplorer_EventHandler ExplorerInlineResponseClose;
        public event ADXOlInspector_EventHandler NewInspector;
        public event ADXOlInspector_EventHandler InspectorActivate;
        public event ADXOlInspector_EventHandler InspectorDeactivate;
        public event ADXOlInspector_EventHandler InspectorClose;

        private void Connect()
        {
            // Only the in-memory Outlook can be connected in this stub: any other host application
            // throws NotSupportedException, whereas the Add-in Express component connects to the
            // events of Outlook itself.
            if (!(module.HostApplication is ApplicationObject app))
            {
                throw new NotSupportedException("Outlook events come from the in-memory Outlook only.");
            }

            app.ItemSend += (object item, ref bool cancel) =>
            {
                var e = new ADXOlItemSendEventArgs(item) { Cancel = cancel };
                ItemSend?.Invoke(this, e);
                cancel = e.Cancel;
            };
            app.NewExplorer += e => NewExplorer?.Invoke(this, e);
            app.ExplorerClose += e => ExplorerClose?.Invoke(this, e);
            app.ExplorerSelectionChange += e => ExplorerSelectionChange?.Invoke(this, e);
            app.ExplorerInlineResponse += i => ExplorerInlineResponse?.Invoke(this, i);
            app.ExplorerInlineResponseClose += e => ExplorerInlineResponseClose?.Invoke(this, e);
            app.NewInspector += i => NewInspector?.Invoke(this, i);
            app.InspectorActivate += i => InspectorActivate?.Invoke(this, i);
            app.InspectorDeactivate += i => InspectorDeactivate?.Invoke(this, i);
            app.InspectorClose += i => InspectorClose?.Invoke(this, i);
        }
    }
}
