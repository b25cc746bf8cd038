/*
 * Declares yes/no queries for what an item supports, covering sharing, links, connectors, uploads,
 * workflows, latest-version sharing and single sign-on.
 */
namespace Mitero.Services.Capabilities
{
    public interface IItemCapabilities
    {
        bool SupportsSharingSend();

        bool SupportsSharingRequest();

        bool SupportsGetSendLink();

        bool SupportsDirectSendLink();

        bool SupportsGetRequestLink();

        bool SupportsConnectorSharing();

        bool SupportsUpload();

        bool SupportsWorkflows();

        bool SupportsSharingLatestVersion();

        bool SupportsAthenaSSO();
    }
}
