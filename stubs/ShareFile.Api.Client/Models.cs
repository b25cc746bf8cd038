// Stands in for the cloud API client (ShareFile.Api.Client): the data models the add-in reads and writes.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ShareFile.Api.Client.Models
{
    /// <summary>Makes the JSON serializer the client reads and writes its models with.</summary>
    public static class JsonSerializerFactory
    {
        public static JsonSerializer GetInstance() => JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
    }

    /// <summary>An enum value that may also be unknown (null), as the service sends it.</summary>
    public class SafeEnum<T> where T : struct
    {
        public T? Enum { get; set; }

        public static SafeEnum<T> Create(T value) => new SafeEnum<T> { Enum = value };

        public static implicit operator SafeEnum<T>(T value) => Create(value);

        public static bool operator ==(SafeEnum<T> a, T b) => a is not null && a.Enum.HasValue && a.Enum.Value.Equals(b);
        public static bool operator !=(SafeEnum<T> a, T b) => !(a == b);
        public static bool operator ==(T a, SafeEnum<T> b) => b == a;
        public static bool operator !=(T a, SafeEnum<T> b) => !(b == a);
        public static bool operator ==(SafeEnum<T> a, SafeEnum<T> b) => ReferenceEquals(a, b) || (a is not null && b is not null && Nullable.Equals(a.Enum, b.Enum));
        public static bool operator !=(SafeEnum<T> a, SafeEnum<T> b) => !(a == b);

        public override bool Equals(object obj) => obj is SafeEnum<T> other ? Nullable.Equals(Enum, other.Enum) : obj is T value && this == value;
        public override int GetHashCode() => Enum.GetHashCode();
        public override string ToString() => Enum?.ToString() ?? string.Empty;
    }

    public class ODataObject
    {
        public string Id { get; set; }
        public Uri url { get; set; }
    }

    public class ODataFeed<T> : ODataObject
    {
        public IEnumerable<T> Feed { get; set; }
    }

    public class Item : ODataObject
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public long? FileSizeBytes { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public Item Parent { get; set; }
        public Zone Zone { get; set; }
        public ItemInfo Info { get; set; }
        public SafeEnum<ItemOperations> ItemOperations { get; set; }
    }

    public class Folder : Item
    {
        public Bundle Bundle { get; set; }
        public Redirection Redirection { get; set; }
        public bool? HasRemoteChildren { get; set; }
        public int? ExpirationDays { get; set; }
        public Capabilities Capabilities { get; set; }
    }

    public class File : Item
    {
        public SafeEnum<FileVirusStatus> VirusStatus { get; set; }
        /// <summary>The folder path of the file, for display.</summary>
        public string SemanticPath { get; set; }
    }

    /// <summary>What the signed-in user may do with an item.</summary>
    public class ItemInfo
    {
        public bool? CanSend { get; set; }
        public bool? CanUpload { get; set; }
        public bool? IsMyHomeFolder { get; set; }
    }

    public class Bundle
    {
        public SafeEnum<BundleType> BundleType { get; set; }
    }

    public class Redirection : ODataObject
    {
        public Uri Uri { get; set; }
    }

    /// <summary>Security and feature facts of the storage behind a folder.</summary>
    public class Capabilities
    {
        public string SecurityScheme { get; set; }
    }

    public class SymbolicLink : Folder
    {
        public Uri Link { get; set; }
    }

    public class Link : Item
    {
        public Uri Uri { get; set; }
    }

    public class Note : Item
    {
    }

    public class FavoriteFolder : ODataObject
    {
    }

    public class Zone : ODataObject
    {
        public string Name { get; set; }
        public ZoneService? ZoneServices { get; set; }
    }

    public class Contact : ODataObject
    {
        public string Email { get; set; }
    }

    public class User : Contact
    {
        public string FullName { get; set; }
        public string Company { get; set; }
        public string Username { get; set; }
    }

    public class AccountUser : User
    {
        public string UserId { get; set; }
        public bool? CanUseFileBox { get; set; }
        public bool IsConnectorAuthorized { get; set; }
    }

    public class ToolInformation : ODataObject
    {
        public string ToolName { get; set; }
        public string Version { get; set; }
    }

    public class Account : ODataObject
    {
        public IEnumerable<string> Subdomains { get; set; }
        public AccountPreferences Preferences { get; set; }
        public bool? IsFreeTrial { get; set; }
        public string PlanTrack { get; set; }
        public bool? HasConnector { get; set; }
        public IEnumerable<ToolInformation> ToolInformation { get; set; }
    }

    public class AccountPreferences : ODataObject
    {
        public SharePreferences SharePreferences { get; set; }
        public int? ShareIDMaxExpirationDays { get; set; }
        public int? RequestIDMaxExpirationDays { get; set; }
        public bool? RequireLoginOnDownload { get; set; }
        public bool? EnableEncryptedEmailForOutlookPlugin { get; set; }
        public bool? EnablePersonalCloudConnectors { get; set; }
    }

    public class SharePreferences
    {
        public SafeEnum<ShareAccessLevels> SendShareLinkShareAccessLevels { get; set; }
        public SafeEnum<ShareAccessLevels> RequestShareLinkShareAccessLevels { get; set; }
    }

    public class DiskSpace : ODataObject
    {
        public bool? EnforceStorageUsage { get; set; }
    }

    public class Capability : ODataObject
    {
        public SafeEnum<CapabilityName> Name { get; set; }
    }

    /// <summary>Add-in settings the account administrator set; a null option is not set.</summary>
    public class OutlookInformation : ODataObject
    {
        public OutlookInformationOptionString DownloadInfoLevel { get; set; }
        public OutlookInformationOptionString UploadInfoLevel { get; set; }
        public OutlookInformationOptionBool NotifyOnDownload { get; set; }
        public OutlookInformationOptionBool NotifyOnUpload { get; set; }
        public OutlookInformationOptionInt MaxDownloads { get; set; }
        public OutlookInformationOptionString RequestText { get; set; }
        public OutlookInformationOptionString SendText { get; set; }
        public OutlookInformationOptionString BannerHTML { get; set; }
        public OutlookInformationOptionBool UseBanner { get; set; }
        public OutlookInformationOptionBool AutoConvert { get; set; }
        public OutlookInformationOptionInt ConvertAbove { get; set; }
        public OutlookInformationOptionBool AttachPaperclip { get; set; }
        public OutlookInformationOptionString EncryptedEmailRecipientVerification { get; set; }
        public OutlookInformationOptionBool EncryptedEmailNotifyOnRead { get; set; }
        public OutlookInformationOptionString LinkExpiration { get; set; }
        public OutlookInformationOptionString EncryptedEmailExpiration { get; set; }
    }

    public class OutlookInformationOptionBool
    {
        public bool Locked { get; set; }
        public bool Value { get; set; }
    }

    public class OutlookInformationOptionInt
    {
        public bool Locked { get; set; }
        public int Value { get; set; }
    }

    public class OutlookInformationOptionString
    {
        public bool Locked { get; set; }
        public string Value { get; set; }
    }

    public class ShareAccessRight
    {
        public ShareAccessRightType? AccessRightType { get; set; }
    }

    public class Share : ODataObject
    {
        public SafeEnum<ShareType> ShareType { get; set; }
        public string Title { get; set; }
        public IEnumerable<Item> Items { get; set; }
        public Item Parent { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public int? MaxDownloads { get; set; }
        public ShareAccessRight ShareAccessRight { get; set; }
        public bool? IsViewOnly { get; set; }
        public Zone Zone { get; set; }
        public bool? UsesStreamIDs { get; set; }
        public SafeEnum<ShareAccessLevel> ShareAccessLevel { get; set; }
        public bool? RequireLogin { get; set; }
        public bool? RequireUserInfo { get; set; }
        /// <summary>The link recipients open.</summary>
        public Uri Uri { get; set; }
        public List<string> Aliases { get; set; }
        /// <summary>Whether the creator is told of downloads/uploads.</summary>
        public bool? Notify { get; set; }
    }

    /// <summary>A recipient address that may open a login-required share.</summary>
    public class ShareAlias : ODataObject
    {
        public string Email { get; set; }
    }

    public class Session : ODataObject
    {
    }

    public class AsyncOperation : ODataObject
    {
    }

    public class DsAuthContext
    {
        public string DsAuthToken { get; set; }
        public string OAuthClientId { get; set; }
        public ObrotroCloudCustomerContext ObrotroCloudContext { get; set; }
    }

    public class ObrotroCloudCustomerContext
    {
        public string CustomerId { get; set; }
        public string GeoId { get; set; }
    }

    public class OAuthTokenMetadata : ODataObject
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
        public string Subdomain { get; set; }
        public string ApiCP { get; set; }
        public string AppCP { get; set; }
        public long ExpiresIn { get; set; }
    }

    public class ConnectorSSOResult : ODataObject
    {
        public string EncryptionKey { get; set; }
    }

    public class EncryptedEmail : ODataObject
    {
        /// <summary>The link recipients open.</summary>
        public Uri Uri { get; set; }
        public string Subject { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public bool? RequireLogin { get; set; }
        public IEnumerable<string> Recipients { get; set; }
        public Item Message { get; set; }
        public IEnumerable<Item> Attachments { get; set; }
        public bool? IsComplete { get; set; }
    }

    public class EncryptedEmailSendParams
    {
        public Item Message { get; set; }
        public IEnumerable<Item> Attachments { get; set; }
    }

    public class WorkflowParticipant
    {
        public Contact Contact { get; set; }
        public SafeEnum<WorkflowRole> Role { get; set; }
    }

    public class CreateWorkflowParams
    {
        public DateTime Due { get; set; }
        public IEnumerable<WorkflowParticipant> Participants { get; set; }
        public string Message { get; set; }
        public bool RestartOnNewVersion { get; set; }
        public SafeEnum<DistributionMethod> DistributionMethod { get; set; }
    }

    public class Workflow : ODataObject
    {
        public SafeEnum<WorkflowType> WorkflowType { get; set; }
        public Item Item { get; set; }
        public DateTime? Due { get; set; }
        public string Message { get; set; }
        public bool? RestartOnNewVersion { get; set; }
        public IEnumerable<WorkflowParticipant> Participants { get; set; }
        public SafeEnum<DistributionMethod> DistributionMethod { get; set; }
        public Uri ShareableLinkUrl { get; set; }
    }

    public class UploadSpecificationRequest
    {
        public string FileName { get; set; }
        public long FileSize { get; set; }
        public Uri Parent { get; set; }
        public UploadMethod Method { get; set; }
        public bool CanResume { get; set; }
        public string BatchId { get; set; }
        public bool BatchLast { get; set; }
        public string Tool { get; set; }
    }

    public enum CapabilityName
    {
        OutlookFileUpload, OutlookChildFolderUpload, OutlookGetLinkCommand, OutlookGetRequestLinkCommand,
        OutlookSharingLatestVersion, OutlookSharingRequest_V2, OutlookSharingSend_V2, OutlookWorkflowCreate, UseDirectSendLink,
        AthenaSSO
    }

    public enum ClientCapability { SSO, CMetadataKeywords, CReferenceDocuments }

    [Flags]
    public enum ShareAccessLevels
    {
        PublicAccessToDownload = 1, Anonymous = 2, NameAndEmail = 4, RequireLoginToDownload = 8, LoginRequiredForAll = 16,
        Employees = 32, ClientsAndEmployees = 64, PasswordProtected = 128
    }

    public enum ShareAccessLevel
    {
        Anyone, Anonymous, NameAndEmail, UserInfoRequired, LoginRequired, LoginRequiredEmployeesOnly, LoginRequiredClientsAndEmployees,
        LoginIfNotEmployee, LoginIfNotInternal
    }

    public enum ShareAccessRightType { None, View, ViewWatermark, Download, DownloadWatermark, Edit, ViewAndDownload }

    public enum ShareType { Send, Request }

    public enum WorkflowType { BuiltIn, Approval, Feedback }

    public enum WorkflowRole { Assignee, ReadOnly }

    public enum DistributionMethod { Secure }

    public enum ItemAlias { Top, Root, Home, FileBox, AllShared, Favorites, TemporaryAttachmentsFolder }

    public enum ItemOrderingMode { Default, OrderByType }

    [Flags]
    public enum ItemOperations { None = 0, Archive = 1 }

    public enum FileVirusStatus { NoActionTaken, NeverScanned, Infected }

    [Flags]
    public enum ZoneService { None = 0, StorageZone = 1, CloudNativeFileOps = 2 }

    public enum BundleType { RequestInbox, MedicalBundle, Approval, WorkflowInstance }

    public enum UploadMethod { Threaded, CloudNativeMultipart, Standard }

    public enum ExceptionReason
    {
        Unknown, Unauthorized, NotFound, BandwidthLimited, ExceedsAccountSizeLimit, ExceedsAccountSizeLimitWithRecommendedAction,
        RecipientRestricted, RequiresFolderPermission, Restricted, ScanFailure, TargetRestricted, UploadFileNameNotAllowed
    }
}
