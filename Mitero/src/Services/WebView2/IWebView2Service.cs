/*
 * Declares a WebView2 install check and an async fetch of a WebView2 environment for a named
 * control.
 */
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;

namespace Mitero.Services.WebView2
{
    public interface IWebView2Service
    {
        bool IsWebView2Installed();

        Task<CoreWebView2Environment> GetWebView2Environment(string controlName);
    }
}
