/*
 * Asks the file-sharing API whether files may be shared view-only and returns a result object with
 * the error message instead of throwing. Remote items are checked one at a time against their
 * parent folder, and the first refusal is returned. Local files are checked together against the
 * temporary attachments folder alias. Each check calls the API synchronously through
 * AsyncHelper.RunSync, and an ODataException from that call becomes a refusal that carries its
 * message.
 */
using Mitero.Extensions;
using Mitero.Services;
using Mitero.ShareInfo;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ShareFile.Api.Client.Enums;
using ShareFile.Api.Client.Extensions;

namespace Mitero.Helpers
{
    public static class ViewOnlyHelper
    {
        /// <summary>
        /// Resolved from the service locator on every access, not cached.
        /// </summary>
        private static IInternalShareFileClient Api => ServiceLocator.Current.GetInstance<IInternalShareFileClient>();

        public static ViewOnlyValidationResult AreShareFileFilesValidForViewOnly(IEnumerable<Item> items)
        {
            // Both Select steps run lazily inside the loop of IsValidForViewOnly, so items after
            // the first refusal are never fetched or checked.
            return IsValidForViewOnly(items
                .Select(i =>
                {
                    // Connector items get the configured FileBox folder as their parent, so the
                    // check runs against that folder instead of fetching their own parent. A null
                    // FileSizeBytes becomes 0.
                    if (i.url.IsConnectorItem())
                    {
                        var rootDirectory = ServiceLocator.Current.GetInstance<ISettingsProvider>().ShareFileSettings.FileBox;
                        var newItem = new Item
                        {
                            Id = i.Id,
                            FileName = i.FileName,
                            FileSizeBytes = i.FileSizeBytes.GetValueOrDefault(),
                            url = i.url,
                            Parent = rootDirectory
                        };

                        return newItem;
                    }
                    return i;
                }).Select(i =>
                {
                    // Items without a parent URL are fetched again with Parent expanded, so the
                    // check below has a folder URL to send.
                    if (i.Parent?.url == null) //fetch the parent in order to make the request if necessary
                    {
                       return AsyncHelper.RunSync(() => Api.Items.Get(i.url).Expand("Parent").ExecuteAsync());
                    }
                    return i;
                
                })); //CheckIfPreviewable calls are done on the parent.
        }

        public static ViewOnlyValidationResult AreLocalFilesValidForViewOnly(IEnumerable<FileInfo> files)
        {
            // The temporary attachments folder alias serves as the common parent URI for all local
            // files.
            var virtualRootUri = Api.Items.GetAlias(ItemAlias.TemporaryAttachmentsFolder);

            // Only the file name and length are sent for each local file.
            return IsValidForViewOnly(files.Select(f => new Item { FileName = f.Name, FileSizeBytes = f.Length }), 
                                        virtualRootUri);
        }

        public static ViewOnlyValidationResult AreLocalFilesValidForViewOnly(IEnumerable<SFFileInfo> files)
        {
            var virtualRootUri = Api.Items.GetAlias(ItemAlias.TemporaryAttachmentsFolder);

            return IsValidForViewOnly(files.Select(f => new Item { FileName = f.Name, FileSizeBytes = f.Size }),
                                        virtualRootUri);
        }

        private static ViewOnlyValidationResult IsValidForViewOnly(IEnumerable<Item> items)
        {
            foreach (var item in items)
            {
                var result = IsValidForViewOnly(item);
                if (!result.IsAllowed)
                {
                    return result;
                }
            }

            return new ViewOnlyValidationResult(true);
        }

        private static ViewOnlyValidationResult IsValidForViewOnly(IEnumerable<Item> items, Uri commonParentFolderUri)
        {
            // An empty list is allowed without calling the API.
            if (!items.Any())
            {
                return new ViewOnlyValidationResult(true);
            }

            try
            {
                // All items go in one request, so a single refusal rejects the whole set.
                // Exceptions other than ODataException reach the caller.
                AsyncHelper.RunSync(() => Api.Items.CheckIfPreviewable(commonParentFolderUri, items ).ExecuteAsync());

                return new ViewOnlyValidationResult(true);
            }
            catch (ODataException ode)
            {
                return new ViewOnlyValidationResult(false, ode.Message);
            }
        }

        private static ViewOnlyValidationResult IsValidForViewOnly(Item item)
        {
            try
            {
                // Relies on item.Parent.url being set, which the parent-fetching step in
                // AreShareFileFilesValidForViewOnly arranges for remote items.
                AsyncHelper.RunSync(() => Api.Items.CheckIfPreviewable(item.Parent.url, new List<Item>{ item } ).ExecuteAsync());

                return new ViewOnlyValidationResult(true);
            }
            catch (ODataException ode)
            {
                return new ViewOnlyValidationResult(false, ode.Message);
            }
        }
    }

    /// <summary>
    /// These helpers create it with a message only when they refuse, so ErrorMessage is null when
    /// IsAllowed is true.
    /// </summary>
    public class ViewOnlyValidationResult
    {
        public bool IsAllowed { get; }
        public string ErrorMessage { get; }

        public ViewOnlyValidationResult(bool isAllowed, string message = null)
        {
            IsAllowed = isAllowed;
            ErrorMessage = message;
        }
    }
}
