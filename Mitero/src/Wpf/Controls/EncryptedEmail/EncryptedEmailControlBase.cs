/*
 * Base for controls that show an encrypted email as HTML text.
 */
using System.Windows.Controls;

namespace Mitero.Wpf.Controls.EncryptedEmail
{
    public abstract class EncryptedEmailControlBase : UserControl
    {
        public abstract void SetWebBrowserDocumentText(string html);
    }
}
