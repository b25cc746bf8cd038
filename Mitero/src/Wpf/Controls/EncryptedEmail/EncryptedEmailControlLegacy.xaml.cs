/*
 * Shows HTML in a WebBrowser control that loads only blank pages and strings it is given. Any
 * other navigation is stopped, and a web or mail link is handed to the system's default handler.
 */
using Mitero.Wpf.Controls.Shared;
using System;
using System.Diagnostics;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Mitero.Wpf.Controls.EncryptedEmail
{
    public partial class EncryptedEmailControlLegacy : EncryptedEmailControlBase
    {
        private readonly string aboutBlank = "about:blank";

        public EncryptedEmailControlLegacy()
        {
            InitializeComponent();
            Browser.Navigate(aboutBlank);
        }

        private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // if about:blank (e.g. NavigateToString), allow
            if (e.Uri == null || e.Uri.ToString().Equals(aboutBlank, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // All other navigations are cancelled in the control, and schemes other than http,
            // https and mailto are dropped without being opened.
            e.Cancel = true;
            if (IsWebLink(e.Uri))
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
        }

        private static bool IsWebLink(Uri uri)
        {
            return uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttp
                    || uri.Scheme == Uri.UriSchemeHttps
                    || uri.Scheme == Uri.UriSchemeMailto);
        }

        public override void SetWebBrowserDocumentText(string html)
        {
            // Queued on the control's dispatcher at background priority, so the call returns
            // before the content loads. The Navigating filter is detached for the load and
            // reattached afterwards.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
            {
                Browser.Navigating -= Browser_Navigating;
                Browser.NavigateToString(html);
                Browser.Navigating += Browser_Navigating;
            }));
        }
    }
}
