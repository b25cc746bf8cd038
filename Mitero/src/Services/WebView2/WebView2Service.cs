using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace Mitero.Services.WebView2
{
    /// <summary>
    /// Each control gets its own user data folder under the add-in's data folder, so controls do
    /// not share browser state. The runtime is looked up in its usual install places.
    /// </summary>
    public class WebView2Service : IWebView2Service
    {
        private const string LogPrefix = "[WebView2Service]";
        private const string UserDataFolderName = "WebView2";

        private readonly ILoggingService loggingService;

        public WebView2Service(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        /// <summary>
        /// True when a WebView2 runtime is found. Any failure of the lookup (no runtime, no loader
        /// library, a platform without WebView2) counts as not installed and is logged.
        /// </summary>
        public bool IsWebView2Installed()
        {
            try
            {
                var version = GetRuntimeVersion();
                loggingService.Info($"{LogPrefix} WebView2 runtime version: {version ?? "none"}");
                return !string.IsNullOrEmpty(version);
            }
            catch (Exception ex)
            {
                loggingService.Warn(ex, $"{LogPrefix} WebView2 runtime not found");
                return false;
            }
        }

        public Task<CoreWebView2Environment> GetWebView2Environment(string controlName)
        {
            var userDataFolder = Path.Combine(Globals.AppDataPath, UserDataFolderName, controlName);
            loggingService.Debug($"{LogPrefix} Creating WebView2 environment for {controlName} in {userDataFolder}");
            return CoreWebView2Environment.CreateAsync(null, userDataFolder);
        }

        /// <summary>
        /// Kept out of line so that a WebView2 assembly that cannot be loaded fails here, inside the
        /// caller's try block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetRuntimeVersion()
        {
            return CoreWebView2Environment.GetAvailableBrowserVersionString();
        }
    }
}
