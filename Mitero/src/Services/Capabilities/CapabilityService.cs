/*
 * Provides item capabilities backed by the client's capability cache, which is keyed by endpoint
 * URI. The cached lookups never call the server. GetCapabilitiesAsync queries the server on a
 * cache miss or when forced, stores the returned feed, and then builds the result with the
 * injected factory. The account-level call reuses this path with a File object whose url is the
 * client's base URI.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Mitero.Extensions;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Models;

namespace Mitero.Services.Capabilities;

public class CapabilityService(
    IShareFileClient shareFileClient,
    ILoggingService loggingService,
    ItemCapabilities.Factory factory)
    : ICapabilityService
{
    private const string LogPrefix = "[CapabilityService]";

    public ImmutableDictionary<SafeEnum<CapabilityName>, Capability> GetCachedCapabilities(
        ODataObject oDataObject)
    {
        // A missing cache entry gives an empty dictionary instead of null.
        return shareFileClient.GetCachedCapabilityDictionary(oDataObject.GetEndpointUri())
               ?? ImmutableDictionary<SafeEnum<CapabilityName>, Capability>.Empty;
    }

    public bool TryGetCapabilities(ODataObject oDataObject, out IItemCapabilities? capabilities)
    {
        var cache = shareFileClient.GetCachedCapabilityDictionary(oDataObject.GetEndpointUri());

        // The method returns true only when a cache entry exists for the object's endpoint.
        if (cache is null)
        {
            capabilities = null;
            return false;
        }

        capabilities = factory(oDataObject);
        return true;
    }

    public async Task<IItemCapabilities> GetCapabilitiesAsync(ODataObject oDataObject, bool force = false)
    {
        var cache = shareFileClient.GetCachedCapabilityDictionary(oDataObject.GetEndpointUri());

        // When force is set, the server is queried even if the cache already holds an entry.
        if (force || cache is null)
        {
            try
            {
                var result = await GetCapabilitiesQuery(oDataObject)
                    .ExecuteAsync()
                    .ConfigureAwait(false);

                // A null feed leaves the existing cache entry unchanged.
                if (result.Feed is not null)
                {
                    shareFileClient.SetCachedCapabilities(oDataObject.GetEndpointUri(), result.Feed);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so the factory below still runs with
                // whatever the cache holds.
                loggingService.Error(ex, $"{LogPrefix} Unable to get ODataObject capabilities.");
            }
        }

        return factory(oDataObject);
    }

    public async Task<IItemCapabilities> GetAccountCapabilitiesAsync(bool force = false)
    {
        // Only url is set, so the capabilities are looked up and cached under the account's base
        // URI.
        var file = new File
        {
            url = shareFileClient.BaseUri
        };

        return await GetCapabilitiesAsync(file, force);
    }

    private global::ShareFile.Api.Client.Requests.IQuery<ODataFeed<Capability>> GetCapabilitiesQuery(ODataObject oDataObject)
    {
        var query = shareFileClient.Capabilities.Get();
        
        // A folder with remote children and a redirection is queried at the redirection's URI. A
        // symbolic link is queried at its Link. Any other object is queried at its own url. The
        // result is still cached under the object's endpoint URI.
        if (oDataObject is Folder
            {
                HasRemoteChildren: true,
                Redirection: not null
            } folder)
        {
            return query.WithBaseUri(folder.Redirection.Uri);
        }
        
        if (oDataObject is SymbolicLink symbolicLink)
        {
            return query.WithBaseUri(symbolicLink.Link);
        }

        return query.WithBaseUri(oDataObject.url);
    }
}
