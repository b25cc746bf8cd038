/*
 * Holds the fixed strings sent as the category and action of analytics events, split into
 * automatic and user-initiated groups. The constants do not tie any action to a category, so the
 * caller picks each pair when logging.
 */
using System.Linq;

namespace Mitero.Services.Analytics
{
    public static class GAEventCategory
    {
        /// <summary>
        /// These values are what the analytics service receives, so changing a string changes the
        /// reported data, while renaming an identifier does not.
        /// </summary>
        public const string Automatic = "Automatic";
        /// <summary>
        /// The value uses a hyphen that the identifier lacks, so reports show "User-Initiated".
        /// </summary>
        public const string UserInitiated = "User-Initiated";
    }

    public static class GAEventAction
    {
        //Automatic Actions
        public const string Startup = "Startup";
        public const string Shutdown = "Shutdown";
        public const string ConvertAll = "ConvertAll";
        public const string AttachmentAutoConvert = "AttachmentAutoConvert";

        //User Actions
        public const string SendFromDisk = "SendFromDisk";
        public const string SendFromShareFile = "SendFromShareFile";
        public const string RequestAFile = "RequestAFile";
        public const string SFEmailSent = "SFEmailSent";
        public const string EncryptedEmailSent = "EncryptedEmailSent";
        public const string OptionsMenu = "OptionsMenu";
        public const string SaveToSF = "SaveToSF";
        public const string RevokeAccess = "RevokeAccess";
        public const string CreateSendShare = "CreateSendShare";
        public const string CreateRequestShare = "CreateRequestShare";
        public const string CreateEncryptedEmail = "CreateEncryptedEmail";
        public const string ViewOnlyShare = "ViewOnlyShare";
        public const string Update = "Update";
        public const string WhatsNew = "WhatsNew";
        public const string AddWorkflowFile = "AddWorkflowFile";
        public const string CreateApproval = "CreateApproval";
        public const string CreateFeedback = "CreateFeedback";
        /// <summary>
        /// This is a separate string from Update, so the two actions are counted apart in reports.
        /// </summary>
        public const string GetLatestUpdate = "GetLatestUpdate";
        //User Actions from MiteroPluginWPF
        public const string MailRecipientWithCF = "MailRecipientWithCF";
        public const string LoginNewUser = "LoginNewUser";
    }
}
