/*
 * Carries whether login succeeded and an OAuth token source.
 */
using Mitero.Enums;

namespace Mitero.Messages
{
    public class LoginFinishedMessage
    {
        public bool Success { get; set; }
        public OAuthTokenSource OAuthTokenSource { get; set; }
    }
}
