using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Entities;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;

namespace Mitero.Extensions
{
    public static class ShareFileClientExtensions
    {
        /// <summary>
        /// Capabilities per client and per API endpoint (absolute URI, case ignored).
        /// </summary>
        private static readonly ConditionalWeakTable<IShareFileClient, ConcurrentDictionary<string, ImmutableDictionary<SafeEnum<CapabilityName>, Capability>>> CapabilityCache =
            new ConditionalWeakTable<IShareFileClient, ConcurrentDictionary<string, ImmutableDictionary<SafeEnum<CapabilityName>, Capability>>>();

        /// <summary>
        /// The capabilities last stored for the endpoint, or null when none were stored.
        /// </summary>
        public static ImmutableDictionary<SafeEnum<CapabilityName>, Capability> GetCachedCapabilityDictionary(this IShareFileClient client, Uri endpoint)
        {
            if (endpoint == null)
            {
                return null;
            }

            return CapabilityCache.GetOrCreateValue(client).TryGetValue(EndpointKey(endpoint), out var capabilities) ? capabilities : null;
        }

        /// <summary>
        /// Replaces the capabilities stored for the endpoint, keyed by capability name.
        /// </summary>
        public static void SetCachedCapabilities(this IShareFileClient client, Uri endpoint, IEnumerable<Capability> capabilities)
        {
            if (endpoint == null || capabilities == null)
            {
                return;
            }

            var dictionary = capabilities
                .Where(capability => capability?.Name != null)
                .GroupBy(capability => capability.Name)
                .ToImmutableDictionary(group => group.Key, group => group.First());
            CapabilityCache.GetOrCreateValue(client)[EndpointKey(endpoint)] = dictionary;
        }

        /// <summary>
        /// The address the item has on the server, looked up by its id or alias ("box",
        /// "allshared", ...).
        /// </summary>
        public static async Task<Uri> GetFinalUriAsync(this ItemsEntity items, string idOrAlias)
        {
            var item = await items.Get(items.GetAlias(idOrAlias)).ExecuteAsync().ConfigureAwait(false);
            return item.url;
        }

        public static async Task<Uri> GetFinalUriAsync(this ItemsEntity items, ItemAlias alias)
        {
            var item = await items.Get(items.GetAlias(alias)).ExecuteAsync().ConfigureAwait(false);
            return item.url;
        }

        /// <summary>
        /// Lets each address into the share (one alias per distinct address, case ignored).
        /// </summary>
        public static async Task CreateAliasesAsync(this SharesEntity shares, Uri shareUrl, IEnumerable<string> emails)
        {
            foreach (var email in emails.Where(e => !string.IsNullOrWhiteSpace(e)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                await shares.CreateAlias(shareUrl, new ShareAlias { Email = email }).ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The current session, asking the server (Prefer header) to include what the value
        /// names, e.g. "navigationlinks".
        /// </summary>
        public static IQuery<Session> GetSessionWithPrefer(this SessionsEntity sessions, string prefer)
        {
            return sessions.Get().AddHeader("Prefer", prefer);
        }

        private static string EndpointKey(Uri endpoint) => endpoint.AbsoluteUri.ToLowerInvariant();
    }
}
