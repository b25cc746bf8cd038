/*
 * Defines the connector identifiers, each prefixed "c-", and classifies them with case-insensitive
 * predicates. IsCloudConnector and IsConnector are built from the narrower checks, so adding an
 * identifier to a narrow predicate also widens the broader ones. A null id matches nothing, since
 * string.Equals returns false against every constant.
 */
using System;

namespace Mitero;

public static class ConnectorGroups
{
    public const string NetworkShares = "c-cifs";
    public const string SharePoint = "c-sp";
    public const string PersonalCloud = "c-pcc";
    public const string ShareConnect = "c-shareconnect";

    /*
     * Personal Cloud Connectors
     * Not to be used interchangeably these indicate specific connectors
     */
    public const string Dropbox = "c-dropbox";
    public const string Box = "c-box";
    public const string OneDrive = "c-onedrive";
    public const string GoogleDrive = "c-googledrive";

    public const string Office365 = "c-o365";
    public const string SharePoint365 = "c-sp365";
    public const string OneDriveBusiness365 = "c-odb365";
    public const string Documentum = "c-documentum";
    public const string MicrosoftExchange = "c-exc";

    /// <summary>
    /// Matches the four individual personal-cloud connectors; the PersonalCloud group id itself is
    /// not among them and is matched only by IsCustomGroup.
    /// </summary>
    public static bool IsPersonalCloudConnector(string id) =>
        string.Equals(Dropbox, id, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(Box, id, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(OneDrive, id, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(GoogleDrive, id, StringComparison.OrdinalIgnoreCase);

    public static bool IsOffice365Connector(string id) =>
        string.Equals(id, SharePoint365, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(id, OneDriveBusiness365, StringComparison.OrdinalIgnoreCase);

    public static bool IsOnPremConnector(string id) =>
        string.Equals(id, NetworkShares, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(id, SharePoint, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(id, Documentum, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(id, MicrosoftExchange, StringComparison.OrdinalIgnoreCase);

    public static bool IsCustomGroup(string id) =>
        string.Equals(id, PersonalCloud, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(id, Office365, StringComparison.OrdinalIgnoreCase);

    public static bool IsCloudConnector(string id) =>
        IsPersonalCloudConnector(id) || IsOffice365Connector(id);

    /// <summary>
    /// True for the personal-cloud, Office 365 and on-premises ids. The group ids PersonalCloud and
    /// Office365, and ShareConnect, fall outside it, so IsConnector("c-o365") is false while
    /// IsConnector("C-SP365") is true.
    /// </summary>
    public static bool IsConnector(string id) =>
        IsCloudConnector(id) || IsOnPremConnector(id);
}
