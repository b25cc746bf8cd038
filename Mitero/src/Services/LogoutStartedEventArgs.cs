/*
 * Carries the OAuth token source of a logout that is starting.
 */
using Mitero.Enums;

namespace Mitero.Services
{
    public class LogoutStartedEventArgs
    {
        public OAuthTokenSource OAuthTokenSource { get; set; }
    }
}
