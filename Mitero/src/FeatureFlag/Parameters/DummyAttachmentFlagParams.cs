using Microsoft.Office.Interop.Outlook;
using Mitero.Services;

namespace Mitero.FeatureFlag.Parameters
{
    /// <summary>
    /// What the "create-dummy-attachment-file" flag needs to attach the link file to a message.
    /// </summary>
    public class DummyAttachmentFlagParams
    {
        public IAttachmentService AttachmentService { get; }
        public MailItem MailItem { get; }

        public DummyAttachmentFlagParams(IAttachmentService attachmentService, MailItem mailItem)
        {
            AttachmentService = attachmentService;
            MailItem = mailItem;
        }
    }
}
