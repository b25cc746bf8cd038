using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ShareFile.Api.Client.Models;

namespace Mitero.Fetchers
{
    public interface IRecentFilesProvider
    {
        /// <summary>
        /// Returns a maded up folder with Id & Name constants
        /// </summary>
        Folder GetRecentFilesFolder();

        /// <summary>
        /// Files for the pseudo folder returned by GetRecentFilesFolder. That folder is built
        /// locally and has no server-side children to fetch.
        /// </summary>
        Task<IReadOnlyList<File>> GetRecentFilesAsync(CancellationToken token = default(CancellationToken));
    }
}
