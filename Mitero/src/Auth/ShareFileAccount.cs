/*
 * Value type pairing an account subdomain with its application control plane.
 */
namespace Mitero.Auth
{
    public struct ShareFileAccount
    {
        public string Subdomain { get; set; }

        public string AppControlPlane { get; set; }
    }
}
