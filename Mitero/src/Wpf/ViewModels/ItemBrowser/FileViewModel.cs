/*
 * Represents one file in the item browser and talks to the rest of the browser only through the
 * MVVM Light messenger. The constructor registers for UpdatePathMessage under the file's Id as
 * token, so only path updates sent for that file reach HandleUpdatePathMessage. SelectCommand
 * sends a SelectMessage under the parent object as token. Setting Path also derives FormattedPath,
 * the folder part shown as a breadcrumb.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.ShareInfo;
using Mitero.Wpf.ViewModels.ItemBrowser.Messages;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser
{
    public class FileViewModel : ViewModelBase, IItemViewModel
    {
        #region Fields

        /// <summary>
        /// Held only as the messenger token that routes SelectMessage to the owning browser.
        /// </summary>
        private readonly object parent;

        private bool isSelected;
        private bool isBusy;
        private string path;

        #endregion Fields

        #region Constructors

        public FileViewModel(File file, object parent)
        {
            Item = file ?? throw new ArgumentNullException(nameof(file));
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));
            
            // Without a semantic path, Path and FormattedPath stay null until an UpdatePathMessage
            // arrives.
            if (!string.IsNullOrWhiteSpace(file.SemanticPath))
            {
                Path = file.SemanticPath;
            }

            // A missing size is shown as zero bytes.
            Size = SFFileInfo.PrettySize(Item.FileSizeBytes.GetValueOrDefault(), 0);
            SelectCommand = new RelayCommand(ExecuteSelectCommand);

            MessengerInstance.Register<UpdatePathMessage>(this, file.Id, HandleUpdatePathMessage);
        }

        #endregion Constructors

        #region Properties

        public Item Item { get; }

        public File File
        {
            // Never null here, since the constructor only accepts a File.
            get { return Item as File; }
        }

        public string Name
        {
            get { return Item.Name; }
        }
        
        public string Size { get; }

        public ICommand SelectCommand { get; }

        public bool IsSelectEnabled
        {
            get { return isSelectEnabled; }
            set { Set(ref isSelectEnabled, value); }
        } private bool isSelectEnabled = true;

        public bool IsSelected
        {
            get { return isSelected; }
            set { Set(ref isSelected, value); }
        }

        public bool IsSelectVisible
        {
            get { return isSelectVisible; }
            set { Set(ref isSelectVisible, value); }
        } private bool isSelectVisible = true;

        public bool IsBusy
        {
            get { return isBusy; }
            set { Set(ref isBusy, value); }
        }

        public bool ShowWarning
        {
            // True only when there is non-blank warning text and the select control is visible.
            get { return !string.IsNullOrWhiteSpace(WarningText) && IsSelectVisible; }
        }

        public string WarningText
        {
            get { return warningText; }
            set
            {
                Set(ref warningText, value);
                // ShowWarning depends on WarningText, so its change is raised as well.
                RaisePropertyChanged(nameof(ShowWarning));
            }
        } private string warningText = string.Empty;

        public string Path
        {
            get
            {
                return path;
            }

            set
            {
                Set(ref path, value);
                // A null path is stored, but FormattedPath keeps its previous value.
                if (value is null)
                {
                    return;
                }

                // The last segment is the file name and is dropped: "Docs/Sub/a.txt" gives "Docs >
                // Sub", and a path with no slash gives an empty string.
                var segments = value.Split('/');

                FormattedPath = string.Join(" > ", segments.Take(segments.Count() - 1));
                // FormattedPath has no notifying setter, so its change is raised here.
                RaisePropertyChanged(() => FormattedPath);
            }
        }

        public string FormattedPath { get; private set; }

        #endregion Properties

        #region Methods

        private void HandleUpdatePathMessage(UpdatePathMessage message)
        {
            // Goes through the Path setter, so FormattedPath is rebuilt too.
            Path = message.Path;
        }

        private void ExecuteSelectCommand()
        {
            MessengerInstance.Send(new SelectMessage(this), parent);
        }

        #endregion Methods
    }
}
