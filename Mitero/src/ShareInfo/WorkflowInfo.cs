using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Transfers;
using Mitero.Banner;
using Mitero.Extensions;
using Mitero.Helpers;
using Mitero.Localization;
using Mitero.Services;
using Mitero.Wpf.Dialogs.MessageBox;
using Mitero.Wpf.ViewModels;
using Mitero.Wpf.ViewModels.MessageBox;
using Mitero.Wpf.ViewModels.Workflows;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Folder = ShareFile.Api.Client.Models.Folder;

namespace Mitero.ShareInfo
{
    /// <summary>
    /// Class for serializing ShareInfo.
    /// </summary>
    public class WorkflowInfo : ShareInfoBase
    {
        /// <summary>
        /// Load treats every user property starting with this prefix as a workflow record, so no
        /// other property may use it.
        /// </summary>
        private const string UserPropertyNamePrefix = "ShareFileWorkflowInfo-";

        /// <summary>
        /// 100 * 1024 * 1024 = 104,857,600 bytes. Files of this size or larger are referenced at
        /// their original path, not copied.
        /// </summary>
        private const int MaxFileSizeToCopy = 100 * 1024 * 1024;

        /// <summary>
        /// One property per instance, so workflows on the same item need distinct TempIDs.
        /// </summary>
        private string UserPropertyName => UserPropertyNamePrefix + this.TempID;

        /// <summary>
        /// Gets or sets the banner identifier that is used alongside the various files/email contents to track the progress and history.
        /// </summary>
        public string BannerId { get; set; }

        /// <summary>
        /// Gets or sets the file that initiated this object.
        /// </summary>
        public SFFileInfo File { get; set; }

        /// <summary>
        /// Gets or sets the destination folder configured for end user to upload their files to.
        /// </summary>
        public Folder Destination { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="WorkflowOptionsViewModel"/> created from the user's selection.
        /// </summary>
        public WorkflowOptionsViewModel WorkflowOptions { get; set; }

        /// <summary>
        /// Gets a description of the ShareInfo object.
        /// </summary>
        [JsonIgnore]
        public override string Description => "Workflow";

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowInfo"/> class.
        /// [Json.NET constructor]
        /// </summary>
        [JsonConstructor]
        public WorkflowInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkflowInfo"/> class.
        /// Public constructor from user selected files.
        /// </summary>
        /// <param name="options">The <see cref="WorkflowOptionsViewModel"/> selection.</param>
        public WorkflowInfo(WorkflowOptionsViewModel options)
        {
            this.WorkflowOptions = options;
            // Starts from send defaults. Any RequireInfo or employee flag from settings stays set,
            // but GetShareAccessLevel checks RequireLogin first, so the level is LoginRequired.
            this.Options = ShareOptions.DefaultForSend;

            // Force login required alongside share create.
            this.Options.RequireLogin = true;

            // Initialize empty.  User will not be able to configure expiration.
            this.Options.Expiration = DateTime.MinValue;

            this.TempID = GenerateTempID();
            this.URL = this.TempID;

            // create unique id for banner instance
            this.BannerId = Guid.NewGuid().ToString();

            // Get which user is setting this up.
            this.SendingUser = ServiceLocator.Current.GetInstance<ISettingsProvider>().ShareFileSettings.User.Id;

            // Set the status as draft.
            this.Status = ShareStatus.Draft;

            LoggingHelper.LoggingService.Info("Created Workflow Info " + this.TempID);
        }

        /// <summary>
        /// Retrieves shared data from an Outlook item.
        /// </summary>
        /// <param name="item">The <see cref="MailItem"/> from which to retrieve the data.</param>
        /// <returns>Returns the list of <see cref="WorkflowInfo"/> objects found on the item.</returns>
        public static List<WorkflowInfo> Load(MailItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            UserProperties properties = null;
            List<WorkflowInfo> retVal = new List<WorkflowInfo>();

            try
            {
                properties = item.UserProperties;
                // No properties gives an empty list; Load never returns null.
                if (properties == null || properties.Count < 1)
                {
                    return retVal;
                }

                foreach (UserProperty property in properties)
                {
                    if (property.Name.StartsWith(UserPropertyNamePrefix))
                    {
                        WorkflowInfo shareInfo = Load<WorkflowInfo>(item, property.Name);
                        if (shareInfo != null)
                        {
                            retVal.Add(shareInfo);
                        }
                    }

                    // Each property wrapper is released as the scan moves on, not left to the
                    // garbage collector.
                    ComObjectHelper.Release(property);
                }
            }
            catch (Exception ex)
            {
                // Any failure ends the scan; records read before it are still returned and nothing
                // is thrown.
                LoggingHelper.LoggingService.Error(ex, "Error retrieving WorkflowInfo from MailItem");
            }
            finally
            {
                ComObjectHelper.Release(properties);
            }

            return retVal;
        }

        /// <inheritdoc />
        public override void Save(MailItem item)
        {
            this.Save(item, this.UserPropertyName);
        }

        /// <inheritdoc />
        public override void Clean(MailItem item)
        {
            // The record is removed synchronously; only the temp folder deletion runs on a thread.
            Remove(item, this.UserPropertyName);

            // Background thread: Clean returns without waiting, and the deletion may be cut off if
            // the process exits.
            Thread _deleteTempFolder = new Thread(this.DeleteTempFolder)
            {
                IsBackground = true,
            };

            _deleteTempFolder.Start();
        }

        /// <inheritdoc />
        public override void InsertHtmlBanner(MailItem item, OutlookWindowType windowType)
        {
            HtmlBannerWorkflow.Insert(item, this);
        }

        /// <inheritdoc />
        public override void InsertTextBanner(MailItem item, OutlookWindowType windowType)
        {
            TextBannerWorkflow.Insert(item, this);
        }

        private void AddLocalFile(string file)
        {
            FileInfo info = new FileInfo(file);
            // A missing file is only logged, so File stays as it was; from TryAddFile that means
            // null.
            if (info.Exists)
            {
                SFFileInfo fileInfo = null;

                // The copy is named by file name alone, so two sources with the same name share
                // one temp path.
                FileInfo newFilePath = new FileInfo(Path.Combine(this.TempFolderPath, info.Name));

                // A file already present in the temp folder under that name is not copied again;
                // the original path is used instead.
                if (info.Length < MaxFileSizeToCopy && !newFilePath.Exists)
                {
                    try
                    {
                        Directory.CreateDirectory(this.TempFolderPath);
                        info.CopyTo(newFilePath.FullName, overwrite: true);
                        fileInfo = SFFileInfo.NewLocal(info.Name, info.Length, newFilePath.FullName);
                    }
                    catch (Exception e)
                    {
                        LoggingHelper.LoggingService.Error(e, "Error copying file to temp dir");
                        fileInfo = SFFileInfo.NewLocal(info.Name, info.Length, info.FullName);
                    }
                }
                else
                {
                    fileInfo = SFFileInfo.NewLocal(info.Name, info.Length, info.FullName);
                }

                this.File = fileInfo;
            }
            else
            {
                LoggingHelper.LoggingService.Error("File missing " + info.FullName);
            }
        }

        /// <summary>
        /// Tries to add an attachment and double checks compatibility
        /// </summary>
        /// <param name="item">The Outlook item to work with.</param>
        /// <param name="newFile">The Outlook attachment to add.</param>
        /// <returns>A boolean to represent if to continue with save or not.</returns>
        public bool TryAddFile(MailItem item, SFFileInfo newFile)
        {
            // Setting this to null initially in case we throw an exception or fail the attachment checks.
            this.File = null;

            // Local files always return true, even when the file is missing and File is left null.
            if (newFile.Type == SFFileType.Local)
            {
                this.AddLocalFile(newFile.Path);

                return true;
            }

            string message = Localized.Workflows_ConnectorItemError;
            bool retVal = false;
            try
            {
                // Connector item URLs are rejected; a null Url is accepted. A malformed Url throws
                // from new Uri and lands in the catch.
                if (newFile.Url != null && new Uri(newFile.Url).IsConnectorItem())
                {
                    return false;
                }

                this.File = newFile;
                // Must be set before returning so the finally block skips the warning.
                retVal = true;

                return true;
            }
            catch (Exception e)
            {
                LoggingHelper.LoggingService.Error(e, "Error checking attachment compatibility");

                return false;
            }
            finally
            {
                // Runs on every false return, after the connector check or an exception, and
                // blocks on a modal dialog before the result reaches the caller.
                if (!retVal)
                {
                    MessageBoxHost msg = new MessageBoxHost(new MessageBoxViewModel
                    {
                        MessageHeaderText = Localized.ConnectorShareGenericErrorTitle,
                        MessageText = message,
                        MessageIcon = MessageBoxIconType.WarningOrange,
                        LinkText = Localized.ClickHereForMoreInformation,
                        LinkUrl = "https://docs.sharefile.com/en-us/sharefile/sharefile-app/sharefile-for-outlook",
                    });
                    msg.ShowDialog();
                }
            }
        }
    }
}
