namespace Mitero.Auth.VdaSSO
{
    /// <summary>
    /// The SSO handle the virtual desktop agent holds for the current session; the token endpoint
    /// exchanges it for an OAuth token.
    /// </summary>
    public class ShareFileSsoHandle
    {
        public string Handle { get; set; }
    }
}
