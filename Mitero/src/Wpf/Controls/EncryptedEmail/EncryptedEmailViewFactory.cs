/*
 * Builds the control that shows an encrypted message. It picks one of two implementations each
 * time Get is called.
 */
using Mitero.Services;
using Mitero.Services.WebView2;

namespace Mitero.Wpf.Controls.EncryptedEmail
{
    /// <summary>
    /// Shows encrypted mail in WebView2 when it is installed, otherwise in the older browser
    /// control.
    /// </summary>
    public class EncryptedEmailViewFactory : IEncryptedEmailViewFactory
    {
        private readonly IWebView2Service webView2Service;
        private readonly ILoggingService loggingService;

        public EncryptedEmailViewFactory(IWebView2Service webView2Service, ILoggingService loggingService)
        {
            this.webView2Service = webView2Service;
            this.loggingService = loggingService;
        }

        public EncryptedEmailControlBase Get()
        {
            // Checked on every call, so a WebView2 installed while the program runs is used for
            // the next control made.
            if (webView2Service.IsWebView2Installed())
            {
                return new EncryptedEmailControl(webView2Service, loggingService);
            }

            // The legacy control is built without the services.
            return new EncryptedEmailControlLegacy();
        }
    }
}
