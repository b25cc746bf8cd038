using System.Collections.Immutable;
using ShareFile.Api.Client.Models;

namespace Mitero.Services.Capabilities
{
    /// <summary>
    ///     Class checking for capabilities on an object.
    /// </summary>
    public class ItemCapabilities : IItemCapabilities
    {
        private readonly ICapabilityService capabilityService;
        private readonly ODataObject sourceObject;

        /// <summary>
        /// Lets a container build an instance for a given object while supplying the service
        /// itself.
        /// </summary>
        public delegate IItemCapabilities Factory(ODataObject obj);

        /// <summary>
        ///     The constructor for ItemCapabilities.
        /// </summary>
        /// <param name="capabilityService">Service to check if api supports capabilities.</param>
        /// <param name="sourceObject">Object to get capabilities from.</param>
        public ItemCapabilities(ICapabilityService capabilityService, ODataObject sourceObject)
        {
            this.capabilityService = capabilityService;
            this.sourceObject = sourceObject;
        }

        /// <summary>
        /// Reads the cached capabilities each call, so results follow cache updates; a null or
        /// empty result becomes an empty dictionary so every check returns false instead of
        /// throwing.
        /// </summary>
        private ImmutableDictionary<SafeEnum<CapabilityName>, Capability> GetCapabilities()
        {
            var capabilities = capabilityService.GetCachedCapabilities(sourceObject);
            if (capabilities == null || capabilities.Count == 0)
            {
                return ImmutableDictionary<SafeEnum<CapabilityName>, Capability>.Empty;
            }
            return capabilities;
        }

        /// <summary>
        ///     Check for the sendshare capability.
        /// </summary>
        /// <returns><c>true</c> if the object has the sendshare capability, otherwise returns <c>false</c>.</returns>
        public bool SupportsSharingSend()
        {
            return GetCapabilities().ContainsKey(CapabilityName.OutlookSharingSend_V2);
        }

        /// <summary>
        ///     Check for the requestsend capability.
        /// </summary>
        /// <returns><c>true</c> if the object has the requestsend capability, otherwise returns <c>false</c>.</returns>
        public bool SupportsSharingRequest()
        {
            return GetCapabilities().ContainsKey(CapabilityName.OutlookSharingRequest_V2);
        }

        /// <summary>
        ///     Check for the getsendlink capability.
        /// </summary>
        /// <returns><c>true</c> if the object has the getsendlink capability, otherwise returns <c>false</c>.</returns>
        public bool SupportsGetSendLink()
        {
            return GetCapabilities().ContainsKey(CapabilityName.OutlookGetLinkCommand);
        }

        /// <summary>
        ///     Check for the directsendlink capability.
        /// </summary>
        /// <returns><c>true</c> if the object has the directsend link capability, otherwise returns <c>false</c>.</returns>
        public bool SupportsDirectSendLink()
        {
            return GetCapabilities().ContainsKey(CapabilityName.UseDirectSendLink);
        }

        /// <summary>
        ///     Check for the getrequestlink capability.
        /// </summary>
        /// <returns><c>true</c> if the object has the getrequestlink capability, otherwise returns <c>false</c>.</returns>
        public bool SupportsGetRequestLink()
        {
            return GetCapabilities().ContainsKey(CapabilityName.OutlookGetRequestLinkCommand);
        }

        /// <summary>
        /// True when either sending a share or getting a link is allowed.
        /// </summary>
        public bool SupportsConnectorSharing()
        {
            var capabilities = GetCapabilities();
            return capabilities.ContainsKey(CapabilityName.OutlookSharingSend_V2) ||
                capabilities.ContainsKey(CapabilityName.OutlookGetLinkCommand);
        }

        public bool SupportsUpload()
        {
            var capabilities = GetCapabilities();
            // Either file upload or child folder upload is enough to allow uploading.
            return capabilities.ContainsKey(CapabilityName.OutlookFileUpload) || 
                capabilities.ContainsKey(CapabilityName.OutlookChildFolderUpload);
        }

        public bool SupportsWorkflows()
        {
            return GetCapabilities().ContainsKey(CapabilityName.OutlookWorkflowCreate);
        }

        /// <summary>
        /// Checks whether sharing the latest version of the item is allowed.
        /// </summary>
        public bool SupportsSharingLatestVersion()
        {
            return GetCapabilities().ContainsKey(CapabilityName.OutlookSharingLatestVersion);
        }

        /// <summary>
        /// Checks whether connectors can be signed in to through the workspace single sign-on.
        /// </summary>
        public bool SupportsAthenaSSO()
        {
            return GetCapabilities().ContainsKey(CapabilityName.AthenaSSO);
        }
    }
}
