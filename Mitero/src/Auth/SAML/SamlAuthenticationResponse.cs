namespace Mitero.Auth.SAML
{
    /// <summary>
    /// The SAML assertion a sign-in produced, with the account and control plane it is for.
    /// </summary>
    public class SamlAuthenticationResponse
    {
        public string SamlToken { get; set; }
        public string Subdomain { get; set; }
        public string AppControlPlane { get; set; }
    }
}
