using System;

namespace Mitero.Wpf.Actions
{
    /// <summary>
    /// Result of the authorization code exchange; Error holds the cause when Status reports a
    /// failure.
    /// </summary>
    public class FormsAuthenticationResponse
    {
        /// <summary>
        /// Gets or sets the authentication status.
        /// </summary>
        public FormsAuthStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the error details (e.g. the issue leading to a failed authentication).
        /// </summary>
        public Exception Error { get; set; }
    }
}
