using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Mitero.Auth
{
    /// <summary>
    /// The control planes the add-in knows. The default one is read from the environment
    /// (MITERO_API_CONTROL_PLANE, MITERO_APP_CONTROL_PLANE, MITERO_OAUTH_CLIENT_ID,
    /// MITERO_OAUTH_CLIENT_SECRET) and points at this machine when they are not set.
    /// </summary>
    public static class ShareFileControlPlanes
    {
        public static ShareFileControlPlaneList Values { get; } = new ShareFileControlPlaneList(new[]
        {
            new ShareFileControlPlane(
                ShareFileEnvironment.Production,
                FromEnvironment("MITERO_API_CONTROL_PLANE", "localhost"),
                FromEnvironment("MITERO_APP_CONTROL_PLANE", FromEnvironment("MITERO_API_CONTROL_PLANE", "localhost")),
                FromEnvironment("MITERO_OAUTH_CLIENT_ID", "mitero-outlook"),
                FromEnvironment("MITERO_OAUTH_CLIENT_SECRET", string.Empty),
                isDefault: true)
        });

        static string FromEnvironment(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
        }
    }

    public class ShareFileControlPlaneList : IEnumerable<ShareFileControlPlane>
    {
        readonly List<ShareFileControlPlane> controlPlanes;

        public ShareFileControlPlaneList(IEnumerable<ShareFileControlPlane> controlPlanes)
        {
            this.controlPlanes = controlPlanes.ToList();
        }

        /// <summary>
        /// The control plane whose API or app domain is the given one (case ignored), or null.
        /// </summary>
        public ShareFileControlPlane this[string controlPlane] =>
            string.IsNullOrWhiteSpace(controlPlane)
                ? null
                : controlPlanes.FirstOrDefault(cp => string.Equals(cp.ApiCP, controlPlane, StringComparison.OrdinalIgnoreCase))
                  ?? controlPlanes.FirstOrDefault(cp => string.Equals(cp.AppCP, controlPlane, StringComparison.OrdinalIgnoreCase));

        public ShareFileControlPlane Default => controlPlanes.FirstOrDefault(cp => cp.IsDefault) ?? controlPlanes.First();

        public IEnumerator<ShareFileControlPlane> GetEnumerator() => controlPlanes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
