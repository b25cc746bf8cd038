/*
 * Declares capability lookups for an API object. These are a cached dictionary keyed by capability
 * name, a non-awaiting Try form, and async fetches for an item or the account, each with a force
 * flag.
 */
using ShareFile.Api.Client.Models;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Mitero.Services.Capabilities
{
    public interface ICapabilityService
    {
        ImmutableDictionary<SafeEnum<CapabilityName>, Capability> GetCachedCapabilities(ODataObject oDataObject);

        bool TryGetCapabilities(ODataObject oDataObject, out IItemCapabilities capabilities);

        Task<IItemCapabilities> GetCapabilitiesAsync(ODataObject oDataObject, bool force = false);

        Task<IItemCapabilities> GetAccountCapabilitiesAsync(bool force = false);
    }
}
