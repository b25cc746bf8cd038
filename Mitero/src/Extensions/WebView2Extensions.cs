using Microsoft.Web.WebView2.Wpf;

namespace Mitero.Extensions
{
    public static class WebView2Extensions
    {
        /// <summary>
        /// Makes the shown page read-only to the user: no text selection, no context menu, no
        /// browser keys (copy, find, print, zoom) and no developer tools. Link clicks still raise
        /// NavigationStarting. Call after EnsureCoreWebView2Async.
        /// </summary>
        public static void DisableUserInput(this WebView2 browser)
        {
            var core = browser.CoreWebView2;
            core.Settings.AreDefaultContextMenusEnabled = false;
            core.Settings.AreBrowserAcceleratorKeysEnabled = false;
            core.Settings.AreDevToolsEnabled = false;
            core.Settings.IsZoomControlEnabled = false;
            core.Settings.IsStatusBarEnabled = false;
            _ = core.AddScriptToExecuteOnDocumentCreatedAsync(
                "document.addEventListener('DOMContentLoaded', function () {" +
                " var s = document.createElement('style');" +
                " s.textContent = '* { -webkit-user-select: none; user-select: none; }';" +
                " document.head.appendChild(s); });" +
                "document.addEventListener('selectstart', function (e) { e.preventDefault(); });" +
                "document.addEventListener('copy', function (e) { e.preventDefault(); });");
        }
    }
}
