/*
 * Represents one folder in the item browser, exposing commands that ask the owning browser,
 * through the MVVM Light messenger with the parent object as token, to select the folder or load
 * its children. Unlike the file view model it keeps no path and registers for no messages.
 */
using System;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Mitero.ShareInfo;
using Mitero.Wpf.ViewModels.ItemBrowser.Messages;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.ItemBrowser
{
    public class FolderViewModel : ViewModelBase, IItemViewModel
    {
        #region Fields

        /// <summary>
        /// Used only as the messenger token for SelectMessage and GetChildrenMessage.
        /// </summary>
        private readonly object parent;

        private bool isSelected;
        private bool isBusy;

        #endregion Fields

        #region Constructors

        public FolderViewModel(Folder folder, object parent)
        {
            Item = folder ?? throw new ArgumentNullException(nameof(folder));
            this.parent = parent ?? throw new ArgumentNullException(nameof(parent));

            // A missing size is shown as zero bytes.
            Size = SFFileInfo.PrettySize(Item.FileSizeBytes.GetValueOrDefault(), 0);
            // Folders that carry a Bundle report that their children cannot be listed.
            CanGetChildren = folder.Bundle is null;
            SelectCommand = new RelayCommand(ExecuteSelectCommand);
            // This command has no can-execute check, so CanGetChildren does not gate it by itself.
            GetChildrenCommand = new RelayCommand(ExecuteGetChildrenCommand);
        }

        #endregion Constructors

        #region Properties

        public Item Item { get; }

        public Folder Folder
        {
            // Never null, since the constructor only accepts a Folder.
            get { return Item as Folder; }
        }

        public string Name
        {
            get { return Item.Name; }
        }
        
        public string Size { get; }
        
        public bool CanGetChildren { get; }

        public bool IsTopLevelFolder { get; set; }

        public ICommand SelectCommand { get; }

        public ICommand GetChildrenCommand { get; }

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
            // Same rule as the file view model: non-blank text and a visible select control.
            get { return !string.IsNullOrWhiteSpace(WarningText) && IsSelectVisible; }
        }
      
        public string WarningText
        {
            get { return warningText; }
            set
            {
                Set(ref warningText, value);
                // Raised so bindings on ShowWarning follow the text.
                RaisePropertyChanged(nameof(ShowWarning));
            }
        } private string warningText = string.Empty;

        #endregion Properties

        #region Methods

        private void ExecuteSelectCommand()
        {
            MessengerInstance.Send(new SelectMessage(this), parent);
        }

        private void ExecuteGetChildrenCommand()
        {
            // The parent handles loading the children; this only sends the request.
            MessengerInstance.Send(new GetChildrenMessage(this), parent);
        }

        #endregion Methods
    }
}
