using AddinExpress.MSO;
using Mitero.Services;
using Microsoft.Office.Interop.Outlook;

namespace Mitero
{
    /// <summary>
    /// Events of the one mail item a window service is connected to (ConnectTo / RemoveConnection):
    /// added attachments go to the attachment service, replies and forwards to the encrypted email
    /// service.
    /// </summary>
    public class ItemEventsClass : ADXOutlookItemEvents
    {
        private readonly OutlookWindowType windowType;

        public ItemEventsClass(AddinModule module, OutlookWindowType windowType)
            : base(module)
        {
            this.windowType = windowType;
        }

        public override void ProcessAttachmentAdd(object attachment)
        {
            ServiceLocator.Current.GetInstance<IAttachmentService>()
                .HandleOutlookAttachmentAddedEvent(ItemObj as MailItem, attachment as Attachment, windowType);
        }

        public override void ProcessReply(object response, ADXCancelEventArgs e) => CheckIfReplyToEncryptedEmail();

        public override void ProcessReplyAll(object response, ADXCancelEventArgs e) => CheckIfReplyToEncryptedEmail();

        public override void ProcessForward(object forward, ADXCancelEventArgs e) => CheckIfReplyToEncryptedEmail();

        /// <summary>The connected item is the one answered.</summary>
        private void CheckIfReplyToEncryptedEmail()
        {
            ServiceLocator.Current.GetInstance<IEncryptedEmailService>().CheckIfReplyToEncryptedEmail(ItemObj as MailItem);
        }
    }
}
