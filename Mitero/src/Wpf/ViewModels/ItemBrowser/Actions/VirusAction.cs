/*
 * Applies the virus scan policy to files. Infected files always get a warning and are blocked
 * unless strictness is DontBlockUnscannedAndInfected. Never-scanned files are warned about and
 * blocked only under BlockUnscannedAndInfected. Folders, files with no status value and files
 * marked NoActionTaken are untouched.
 */
using System.Threading.Tasks;
using ShareFile.Api.Client.Models;
using Mitero.Localization;
using Mitero.Enums;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class VirusAction : ItemActionBase
    {
        public VirusAction(VirusStrictness virusStrictness)
        {
            Action = item =>
                     {
                         if (item is FileViewModel fileViewModel)
                         {
                             // A null Enum means the status value is unknown, so the comparisons
                             // below are skipped entirely.
                             if (fileViewModel.File.VirusStatus.Enum is not null && fileViewModel.File.VirusStatus != FileVirusStatus.NoActionTaken)
                             {
                                 if (fileViewModel.File.VirusStatus == FileVirusStatus.Infected)
                                 {
                                     fileViewModel.WarningText = Localized.VirusWarning;

                                     // For example, under DontBlockUnscannedAndInfected an
                                     // infected file shows the warning but stays selectable; under
                                     // any other strictness it is also disabled.
                                     if (virusStrictness != VirusStrictness.DontBlockUnscannedAndInfected)
                                     {
                                         fileViewModel.IsSelectEnabled = false;
                                     }
                                 }
                                 else if (virusStrictness == VirusStrictness.BlockUnscannedAndInfected && fileViewModel.File.VirusStatus == FileVirusStatus.NeverScanned)
                                 {
                                     fileViewModel.WarningText = Localized.FileNotVirusScanned;
                                     fileViewModel.IsSelectEnabled = false;
                                 }
                             }
                         }

                         return Task.CompletedTask;
                     };
        }
    }
}
