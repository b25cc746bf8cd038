using System;
using System.Reflection;
using Microsoft.Office.Interop.Outlook;
using Mitero.Helpers;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Mitero.Extensions
{
    /// <summary>
    /// The inline reply of an explorer (the reply written inside the reading pane). The
    /// properties exist from Outlook 2013 on and are not in the older interop types, so they are
    /// read late-bound; an Outlook without them answers null.
    /// </summary>
    public static class ExplorerExtensions
    {
        public static bool HasActiveInlineResponse(this Explorer explorer)
        {
            var response = GetProperty(explorer, "ActiveInlineResponse");
            ComObjectHelper.Release(response);
            return response != null;
        }

        /// <summary>
        /// The mail item being written inline, or null when there is none.
        /// </summary>
        public static MailItem ActiveInlineResponse(this Explorer explorer)
        {
            var response = GetProperty(explorer, "ActiveInlineResponse");
            if (response is MailItem mailItem)
            {
                return mailItem;
            }

            // An inline meeting response or similar is not a mail item.
            ComObjectHelper.Release(response);
            return null;
        }

        /// <summary>
        /// The Word document of the inline reply, or null when there is no inline reply.
        /// </summary>
        public static Document ActiveInlineResponseWordEditor(this Explorer explorer)
        {
            var editor = GetProperty(explorer, "ActiveInlineResponseWordEditor");
            if (editor is Document document)
            {
                return document;
            }

            ComObjectHelper.Release(editor);
            return null;
        }

        private static object GetProperty(Explorer explorer, string name)
        {
            if (explorer == null)
            {
                return null;
            }

            try
            {
                return explorer.GetType().InvokeMember(name,
                    BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance, null, explorer, null);
            }
            catch (System.Exception ex) when (ex is MissingMemberException || ex is TargetInvocationException
                                              || ex is System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }
    }
}
