/*
 * Lists provider identifiers, mostly the connector ids without the "c-" prefix, and classifies
 * them with case-insensitive predicates. GetConnectorGroup runs those predicates in a fixed order
 * to map a provider to its ConnectorGroups id; for example, "Dropbox" gives "c-pcc" and "odb365"
 * gives "c-o365".
 */
using System;

namespace Mitero;

public static class Providers
{
    public const string ShareFile = "sf";
    public const string ZeroKnowledge = "proxyservice";
    public const string NetworkShares = "cifs";
    public const string SharePoint = "sp";
    public const string ShareConnect = "shareconnect";
    public const string Dropbox = "dropbox";
    public const string Box = "box";
    public const string OneDrive = "onedrive";
    public const string GoogleDrive = "googledrive";
    public const string SharePoint365 = "sp365";
    public const string OneDriveBusiness365 = "odb365";
    public const string Documentum = "documentum";

    /// <summary>
    /// Any provider that none of the four checks matches, such as ShareFile, ZeroKnowledge,
    /// ShareConnect or Documentum, throws NotImplementedException instead of returning null, so
    /// callers must check the provider first or catch the exception.
    /// </summary>
    public static string GetConnectorGroup(string provider)
    {
        if (Providers.IsPersonalCloudConnector(provider))
        {
            return ConnectorGroups.PersonalCloud;
        }
        else if (Providers.IsNetworkShareConnector(provider))
        {
            return ConnectorGroups.NetworkShares;
        }
        else if (Providers.IsSharePointConnector(provider))
        {
            return ConnectorGroups.SharePoint;
        }
        else if (Providers.IsOffice365Connector(provider))
        {
            return ConnectorGroups.Office365;
        }
        else
        {
            throw new NotImplementedException("Not able to get connector group for unsupported provider: " + provider);
        }
    }

    public static bool IsPersonalCloudConnector(string provider) =>
        string.Equals(Dropbox, provider, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(Box, provider, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(OneDrive, provider, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(GoogleDrive, provider, StringComparison.OrdinalIgnoreCase);

    public static bool IsOffice365Connector(string provider) =>
        string.Equals(SharePoint365, provider, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(OneDriveBusiness365, provider, StringComparison.OrdinalIgnoreCase);

    public static bool IsNetworkShareConnector(string provider) =>
        string.Equals(NetworkShares, provider, StringComparison.OrdinalIgnoreCase);

    public static bool IsSharePointConnector(string provider) =>
        string.Equals(SharePoint, provider, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Narrower than IsOffice365Connector: only sp365 matches, and odb365 has its own check below.
    /// </summary>
    public static bool IsSharePointOnlineConnector(string provider) =>
        string.Equals(SharePoint365, provider, StringComparison.OrdinalIgnoreCase);

    public static bool IsOneDriveForBusinessConnector(string provider) =>
        string.Equals(OneDriveBusiness365, provider, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Lists only the cifs and sp providers; none of the personal-cloud or Office 365 providers
    /// appear.
    /// </summary>
    public static readonly string[] SsoSupportedProviders = new[]
    {
        NetworkShares,
        SharePoint
    };
}
