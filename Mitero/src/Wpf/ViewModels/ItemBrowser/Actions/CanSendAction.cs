/*
 * Blocks files whose info forbids sending and shows a cannot-send warning; folders are untouched.
 */
using System.Threading.Tasks;
using Mitero.Localization;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class CanSendAction : ItemActionBase
    {
        public CanSendAction()
        {
            Action = item =>
            {
                if (item is FileViewModel fileViewModel)
                {
                    // The compare is false when Info is null and when CanSend is true or null, so
                    // only an explicit false blocks the file.
                    if (fileViewModel.File.Info?.CanSend == false)
                    {
                        item.IsSelectEnabled = false;
                        item.WarningText = Localized.ConnectorShareFileCantSend;
                    }
                }

                return Task.CompletedTask;
            };
        }
    }
}
