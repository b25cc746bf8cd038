// Host stand-in for Add-in Express's item events (AddinExpress.MSO.ADXOutlookItemEvents): connects to one
// Outlook item at a time and calls the Process* methods a subclass overrides when the item's events fire
// (in-memory items raise them: Attachments.Add, Reply, ReplyAll, Forward).
using System;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Outlook.InMemory;

namespace AddinExpress.MSO
{
    public abstract class ADXOutlookItemEvents : IDisposable
    {
        protected ADXOutlookItemEvents(ADXAddinModule module)
        {
            Module = module;
        }

        public ADXAddinModule Module { get; }

        /// <summary>The connected item, or null.</summary>
        public object ItemObj { get; private set; }

        public bool IsConnected => ItemObj != null;

        public void ConnectTo(object anItem)
        {
            RemoveConnection();
            ItemObj = anItem;
            // Only in-memory mail items get their events wired in this stub. Any other item is
            // still kept in ItemObj and counts as connected, but it never leads to a Process*
            // call, whereas the real class connects to the events of other Outlook item types too.
            if (anItem is MailItemObject mail)
            {
                mail.AttachmentAdd += OnAttachmentAdd;
                mail.Replying += OnReply;
                mail.ReplyingAll += OnReplyAll;
                mail.Forwarding += OnForward;
            }
        }

        public void RemoveConnection()
        {
            if (ItemObj is MailItemObject mail)
            {
                mail.AttachmentAdd -= OnAttachmentAdd;
                mail.Replying -= OnReply;
                mail.ReplyingAll -= OnReplyAll;
                mail.Forwarding -= OnForward;
            }

            ItemObj = null;
        }

        public virtual void ProcessAttachmentAdd(object attachment)
        {
        }

        public virtual void ProcessReply(object response, ADXCancelEventArgs e)
        {
        }

        public virtual void ProcessReplyAll(object response, ADXCancelEventArgs e)
        {
        }

        public virtual void ProcessForward(object forward, ADXCancelEventArgs e)
        {
        }

        public virtual void Dispose() => RemoveConnection();

        private void OnAttachmentAdd(Attachment attachment) => ProcessAttachmentAdd(attachment);

        private void OnReply(object response, ref bool cancel) => cancel = Raise(ProcessReply, response, cancel);

        private void OnReplyAll(object response, ref bool cancel) => cancel = Raise(ProcessReplyAll, response, cancel);

        private void OnForward(object response, ref bool cancel) => cancel = Raise(ProcessForward, response, cancel);

        private static bool Raise(Action<object, ADXCancelEventArgs> process, object response, bool cancel)
        {
            var e = new ADXCancelEventArgs { Cancel = cancel };
            process(response, e);
            return e.Cancel;
        }
    }
}
