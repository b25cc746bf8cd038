/*
 * Supplies the help dialog title, made of the plugin name and version, and the notices text, which
 * is read from ThirdParty.txt in the application base directory each time it is accessed.
 */
using System.IO;
using GalaSoft.MvvmLight;
using Mitero.Localization;

namespace Mitero.Wpf.ViewModels.ThirdPartyNotices
{
    public class ThirdPartyNoticesViewModel : ViewModelBase
    {
        public string HelpDialogTitle => $"{Localized.PluginName} v{Globals.Version}";

        public string ThirdPartyNoticesText
        {
            get
            {
                var appPath = System.AppDomain.CurrentDomain.BaseDirectory;
                var filePath = Path.Combine(appPath, "ThirdParty.txt");
                return File.ReadAllText(filePath);
            }
        }
    }
}
