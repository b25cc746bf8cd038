using System.Threading;
using System.Threading.Tasks;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;

namespace Mitero.Auth.Connector
{
    /// <summary>
    /// Runs a query against a connector folder.
    /// </summary>
    public interface IConnectorAuthService
    {
        /// <summary>
        ///     Attempts to execute the query.
        /// </summary>
        /// <typeparam name="T">Return type of the query</typeparam>
        /// <param name="query">The query.</param>
        /// <param name="folder">The folder within which the query will be executed.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>Whatever the query results in.</returns>
        Task<T> TryExecuteAsync<T>(IQuery<T> query, Folder folder, CancellationToken token = default(CancellationToken))
            where T : ODataObject;

        /// <summary>
        /// Returns the signed-in user with the connector authorization the service reports for it.
        /// </summary>
        Task<AccountUser> GetConnectorResultForLogin(AccountUser user);
    }
}
