/*
 * Holds the file and destination folder chosen for starting a workflow, plus its options. A file
 * can be chosen from a local path, which is wrapped as a local SFFileInfo with its name, length
 * and full path, or passed in as an existing SFFileInfo. Both overloads set File and then raise
 * FileChosen. The display properties FileName, IsShareFile, IsExternal, FileSize and HasFile all
 * derive from File.
 */
using System;
using GalaSoft.MvvmLight;
using Mitero.ShareInfo;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.ViewModels.Workflows
{
    public class StartWorkflowViewModel : ViewModelBase
    {
        private SFFileInfo file;
        private Folder destination;

        public event EventHandler FileChosen;

        public SFFileInfo File
        {
            get => this.file;
            private set
            {
                // FileName, IsShareFile, IsExternal, FileSize and HasFile derive from File, so they are only re-raised
                // when the value actually changed.
                if (this.Set(nameof(File), ref this.file, value))
                {
                    this.RaisePropertyChanged(nameof(FileName));
                    this.RaisePropertyChanged(nameof(IsShareFile));
                    this.RaisePropertyChanged(nameof(IsExternal));
                    this.RaisePropertyChanged(nameof(FileSize));
                    this.RaisePropertyChanged(nameof(HasFile));
                }
            }
        }

        public Folder Destination
        {
            get => this.destination;
            set
            {
                this.Set(nameof(Destination), ref this.destination, value);
            }
        }

        public WorkflowOptionsViewModel Options { get; } = new WorkflowOptionsViewModel();

        public bool IsExternal => this.File?.Type == SFFileType.Local;
        
        public bool IsShareFile => this.File?.Type == SFFileType.ShareFileV3;

        public bool HasFile => this.File != null;

        public string FileName => this.File?.Name;

        public string FileSize => this.File.PrettySize();

        public void SelectFile(string path)
        {
            // FileInfo reads Length from disk, so a missing path throws FileNotFoundException
            // here, before File changes or FileChosen fires.
            var fi = new System.IO.FileInfo(path);
            this.File = SFFileInfo.NewLocal(fi.Name, fi.Length, fi.FullName);
            this.FileChosen?.Invoke(this, EventArgs.Empty);
        }

        public void SelectFile(SFFileInfo file)
        {
            this.File = file;
            // FileChosen fires even when the same file is passed again, although the property
            // notifications then do not.
            this.FileChosen?.Invoke(this, EventArgs.Empty);
        }
    }
}
