// Stands in for the cloud API client (ShareFile.Api.Client): namespaces the add-in imports without using a type from them.
namespace ShareFile.Api.Client.Enums { internal static class NamespaceMarker { } }
namespace ShareFile.Api.Client.Utilities { internal static class NamespaceMarker { } }
namespace ShareFile.Api.Client.Events.SessionManagement { internal static class NamespaceMarker { } }
