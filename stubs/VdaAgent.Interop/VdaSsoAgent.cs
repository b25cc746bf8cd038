// Stands in for the virtual desktop agent's COM interop surface (the SSO part of the agent
// installed on the session host). The agent is not rebuilt here and there is no COM activation
// under Mono: the coclass is a plain class that reads the session's SSO handle from the
// session's environment variable VDA_SSO_HANDLE, which the agent would hold for the session.
using System;

namespace VdaAgent.Interop
{
    /// <summary>
    /// SSO services of the agent for the current session.
    /// </summary>
    public interface IVdaSsoAgent
    {
        /// <summary>
        /// The SSO handle of the current session, or null when the session has none.
        /// </summary>
        string GetSessionSsoHandle();
    }

    /// <summary>
    /// The agent's coclass; created with <c>new</c> as an interop coclass would be.
    /// </summary>
    public class VdaSsoAgent : IVdaSsoAgent
    {
        public const string HandleVariable = "VDA_SSO_HANDLE";

        public string GetSessionSsoHandle()
        {
            string handle = Environment.GetEnvironmentVariable(HandleVariable);
            return string.IsNullOrWhiteSpace(handle) ? null : handle.Trim();
        }
    }
}
