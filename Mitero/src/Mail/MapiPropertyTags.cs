/*
 * Holds URL-form identifiers for MAPI properties on attachments, mail items and recipients,
 * grouped into nested static classes.
 */
namespace Mitero.Mail
{
    /// <summary>
    /// MAPI Properties
    /// </summary>
    public static class MapiPropertyTags
    {
        /// <summary>
        /// Doubled braces come out as literal braces in string.Format, so formatting fills only
        /// {0}. For example, the name X gives the schema path ending in the braced GUID followed by
        /// /X.
        /// </summary>
        public const string NamedPropertySchemaFormat = "http://schemas.microsoft.com/mapi/string/{{00020386-0000-0000-C000-000000000046}}/{0}";

        public static class Attachment
        {
            public const string PR_ATTACHMENT_HIDDEN = @"http://schemas.microsoft.com/mapi/proptag/0x7FFE000B";
            public const string PR_ATTACH_CONTENT_ID_W = @"http://schemas.microsoft.com/mapi/proptag/0x3712001F";
            public const string PR_ATTACH_MIME_TAG_W = @"http://schemas.microsoft.com/mapi/proptag/0x370E001F";
        }

        public static class MailItem
        {
            public const string PR_TRANSPORT_MESSAGE_HEADERS = @"http://schemas.microsoft.com/mapi/proptag/0x007D001E";
        }

        public static class Recipient
        {
            public const string PR_SMTP_ADDRESS = @"http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        }
    }
}
