using System.Collections.Generic;
using System.Threading.Tasks;
using Mitero.Services.Capabilities;
using ShareFile.Api.Client.Models;

namespace Mitero.Extensions
{
    public static class ShareLatestVersionExtensions
    {
        /// <summary>
        /// True when every item allows sharing its latest version; the capabilities of each item's
        /// endpoint are fetched when not cached yet.
        /// </summary>
        public static async Task<bool> CanShareLatestVersionAsync(this IEnumerable<Item> items)
        {
            var capabilityService = ServiceLocator.Current.GetInstance<ICapabilityService>();
            foreach (var item in items)
            {
                var capabilities = await capabilityService.GetCapabilitiesAsync(item).ConfigureAwait(false);
                if (!capabilities.SupportsSharingLatestVersion())
                {
                    return false;
                }
            }

            return true;
        }
    }
}
