namespace Mitero.Exceptions
{
    using System;

    /// <summary>
    /// The signed-in token was revoked or has expired and could not be refreshed; the user has
    /// been signed out.
    /// </summary>
    public class TokenRevokedOrExpiredException : Exception
    {
        public TokenRevokedOrExpiredException()
        { }
    }

    /// <summary>
    /// The user canceled a send while its files were uploading.
    /// </summary>
    public class CancelSendException : Exception
    {
        public CancelSendException()
        { }
    }

    /// <summary>
    /// An upload for a send failed; the message is shown to the user.
    /// </summary>
    public class FailedUploadException : Exception
    {
        public FailedUploadException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// A connector refused the request and asks for credentials.
    /// </summary>
    public class ConnectorAuthenticationRequiredException : Exception
    {
        public ConnectorAuthenticationRequiredException()
        { }

        public ConnectorAuthenticationRequiredException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// A connector refused the request without naming any authentication scheme to answer with.
    /// </summary>
    public class NoConnectorAuthenticationChallengeException : Exception
    {
        public NoConnectorAuthenticationChallengeException()
        { }

        public NoConnectorAuthenticationChallengeException(string message)
            : base(message)
        { }
    }

    /// <summary>
    /// Signing in to a network resource (a connector) failed or was canceled.
    /// </summary>
    public class NetworkAuthenticationException : Exception
    {
        public NetworkAuthenticationException(string message)
            : base(message)
        { }
    }
}
