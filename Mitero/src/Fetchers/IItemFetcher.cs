using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;

namespace Mitero.Fetchers
{
    /// <summary>
    /// Reads the folder tree one level at a time: the top folder, its direct items, then the
    /// children of a folder on request.
    /// </summary>
    public interface IItemFetcher
    {
        /// <summary>
        /// Gets the top level folder user has access to.
        /// </summary>
        /// <returns>A task containing a <see cref="Folder"/> that represents the top level folder.</returns>
        Task<Folder> GetTopFolderAsync(CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Gets all folders and files under the top level folder.
        /// </summary>
        /// <returns>A task containing a list of <see cref="Item"/> in the top level folder.</returns>
        Task<IEnumerable<Item>> GetRootLevelItemsAsync(CancellationToken token = default(CancellationToken));

        /// <summary>
        /// Gets the folders and files under the parent folder.
        /// </summary>
        /// <param name="parent">The parent folder.</param>
        /// <returns>A task containing a list of <see cref="Item"/> under the parent folder.</returns>
        Task<IReadOnlyList<Item>> GetChildrenAsync(Folder parent, CancellationToken token = default(CancellationToken));
    }
}
