using System.Threading.Tasks;

namespace Mitero.Auth.VdaSSO
{
    /// <summary>
    ///     VDA SSO Authentication
    /// </summary>
    public interface IVdaSsoAuthentication
    {
        /// <summary>
        ///     Get ShareFile SSO handle
        /// </summary>
        /// <returns>Returns the ShareFile SSO handle associated with the current VDA session</returns>
        Task<ShareFileSsoHandle> GetShareFileSsoHandle();
    }
}
