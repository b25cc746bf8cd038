/*
 * Carries whether a login succeeded and its OAuth token source.
 */
using Mitero.Enums;

namespace Mitero.Services
{
    public class LoginFinishedEventArgs
    {
        public bool Success { get; set; }

        public OAuthTokenSource OAuthTokenSource { get; set; }
    }
}
