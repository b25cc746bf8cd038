using System;
using Microsoft.Office.Interop.Outlook;

namespace Mitero.Extensions
{
    public static class AttachmentExtensions
    {
        private const string PrAttachLongFilename = "http://schemas.microsoft.com/mapi/proptag/0x3707001F";

        /// <summary>
        /// The attachment's file name. Outlook refuses FileName for some embedded items; then the
        /// long file name property is read. Empty when the attachment has no name at all.
        /// </summary>
        public static string GetFileName(this Attachment attachment)
        {
            try
            {
                var fileName = attachment.FileName;
                if (!string.IsNullOrEmpty(fileName))
                {
                    return fileName;
                }
            }
            catch (System.Exception)
            {
            }

            try
            {
                return attachment.PropertyAccessor?.GetProperty(PrAttachLongFilename) as string ?? string.Empty;
            }
            catch (System.Exception)
            {
                return string.Empty;
            }
        }
    }
}
