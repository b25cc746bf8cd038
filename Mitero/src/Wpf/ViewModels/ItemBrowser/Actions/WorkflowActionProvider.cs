/*
 * For workflows, allows only files, then blocks files according to the virus strictness setting,
 * then hides the select box on top-level folders and clears their warnings.
 */
using Mitero.Services;
using Mitero.Wpf.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser.Actions
{
    internal class WorkflowActionProvider : ItemActionProviderBase
    {
        public WorkflowActionProvider(ItemBrowserOptions options, ISettingsProvider settingsProvider) : base(options)
        {
            itemActions.Add(new CanSelectFilesFoldersAction(canSelectFiles: true, canSelectFolders: false));
            itemActions.Add(new VirusAction(settingsProvider.ShareFileSettings.VirusStrictness));
            itemActions.Add(new TopLevelFolderAction());
        }
    }
} 
