using System;
using System.Threading.Tasks;
using Mitero.Services;
using VdaAgent.Interop;

namespace Mitero.Auth.VdaSSO
{
    /// <summary>
    /// Asks the virtual desktop agent's COM object for the current session's SSO handle.
    /// </summary>
    public class VdaSsoAuthentication : IVdaSsoAuthentication
    {
        const string LogPrefix = "[VdaSsoAuthentication]";
        readonly ILoggingService loggingService;

        public VdaSsoAuthentication(ILoggingService loggingService)
        {
            this.loggingService = loggingService;
        }

        /// <summary>
        /// Returns null when the agent has no handle for the session or cannot be reached.
        /// </summary>
        public Task<ShareFileSsoHandle> GetShareFileSsoHandle()
        {
            return Task.Run(() =>
            {
                try
                {
                    IVdaSsoAgent agent = new VdaSsoAgent();
                    string handle = agent.GetSessionSsoHandle();
                    if (string.IsNullOrEmpty(handle))
                    {
                        loggingService.Warn($"{LogPrefix} The virtual desktop agent has no SSO handle for this session.");
                        return null;
                    }

                    loggingService.Info($"{LogPrefix} Obtained the session's SSO handle from the virtual desktop agent.");
                    return new ShareFileSsoHandle { Handle = handle };
                }
                catch (Exception ex)
                {
                    loggingService.Error(ex, $"{LogPrefix} Unable to get the SSO handle from the virtual desktop agent.");
                    return null;
                }
            });
        }
    }
}
