// Stands in for the cloud API client (ShareFile.Api.Client): the client, its configuration and its credentials.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ShareFile.Api.Client.Credentials;
using ShareFile.Api.Client.Entities;
using ShareFile.Api.Client.Logging;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Requests.Providers;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using ShareFile.Api.Client.Transfers;
using ShareFile.Api.Client.Transfers.Uploaders;

namespace ShareFile.Api.Client
{
    public static class Constants
    {
        public static class XPath
        {
            /// <summary>Asks for the primary version of each item only; the store keeps one version.</summary>
            public const string VersionPrimaryOnly = "Version/Primary";
        }
    }

    public class Configuration
    {
        public string ToolName { get; set; }
        public string ToolVersion { get; set; }
        public bool LogFullResponse { get; set; }
        public bool LogPersonalInformation { get; set; }
        public IEnumerable<CultureInfo> SupportedCultures { get; set; }
        public Dictionary<string, IEnumerable<ClientCapability>> ClientCapabilities { get; set; }
        public IWebProxy ProxyConfiguration { get; set; }
        public ILogger Logger { get; set; }
        public bool AlwaysPresentCredentials { get; set; }

        public static Configuration Default() => new Configuration { ToolName = "apiclient", ToolVersion = "1.0" };
    }

    public interface IShareFileClient
    {
        Uri BaseUri { get; set; }
        Configuration Configuration { get; }
        ItemsEntity Items { get; }
        UsersEntity Users { get; }
        AccountsEntity Accounts { get; }
        SharesEntity Shares { get; }
        SessionsEntity Sessions { get; }
        CapabilitiesEntity Capabilities { get; }

        void AddCredentials(Uri uri, string authenticationType, NetworkCredential credential);
        void AddOAuthCredentials(OAuthToken token);
        NetworkCredential GetCredential(Uri uri, string authenticationType);
        void RemoveCredentials(Uri uri, string authenticationType);
        void ClearCredentialsAndCookies();
        void InitSession(Uri baseUri, string accessToken);

        IUploader GetFileUploader(UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null, int? expirationDays = null);
        IUploader GetFileUploader(ActiveUploadState state, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null, int? expirationDays = null);

        Task ExecuteAsync(IQuery query, CancellationToken token = default);
        Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = default) where T : class;
    }

    public interface IInternalShareFileClient : IShareFileClient
    {
        ConnectorSSOEntity ConnectorSSO { get; }
        DsAuthEntity DsAuth { get; }
        EncryptedEmailsEntity EncryptedEmails { get; }
        WorkflowsEntity Workflows { get; }
    }

    public class ShareFileClient : IShareFileClient
    {
        const string ProviderTypeName = "ShareFile.Api.Client.Requests.Providers.RequestProvider, ShareFile.Api.Client.Internal";

        readonly Dictionary<string, NetworkCredential> credentials = new Dictionary<string, NetworkCredential>();
        IRequestProvider provider;

        public ShareFileClient(string baseUri, Configuration configuration = null)
        {
            BaseUri = new Uri(baseUri);
            Configuration = configuration ?? Configuration.Default();
            Items = new ItemsEntity(this);
            Users = new UsersEntity(this);
            Accounts = new AccountsEntity(this);
            Shares = new SharesEntity(this);
            Sessions = new SessionsEntity(this);
            Capabilities = new CapabilitiesEntity(this);
        }

        public Uri BaseUri { get; set; }
        public Configuration Configuration { get; }
        public ItemsEntity Items { get; }
        public UsersEntity Users { get; }
        public AccountsEntity Accounts { get; }
        public SharesEntity Shares { get; }
        public SessionsEntity Sessions { get; }
        public CapabilitiesEntity Capabilities { get; }

        /// <summary>
        /// The storage provider an item url belongs to: the first path segment ("sf" for the
        /// account's own storage, a connector name otherwise).
        /// </summary>
        public static string GetProvider(Uri uri)
        {
            var segments = uri.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return segments.Length > 0 ? segments[0].ToLowerInvariant() : "sf";
        }

        static string Key(Uri uri, string authenticationType) =>
            uri.GetLeftPart(UriPartial.Authority).ToLowerInvariant() + "|" + authenticationType.ToLowerInvariant();

        public void AddCredentials(Uri uri, string authenticationType, NetworkCredential credential)
        {
            lock (credentials) credentials[Key(uri, authenticationType)] = credential;
        }

        public void AddOAuthCredentials(OAuthToken token)
        {
            AddCredentials(BaseUri, "Bearer", new OAuth2Credential(token));
        }

        public NetworkCredential GetCredential(Uri uri, string authenticationType)
        {
            lock (credentials) return credentials.TryGetValue(Key(uri, authenticationType), out var credential) ? credential : null;
        }

        public void RemoveCredentials(Uri uri, string authenticationType)
        {
            lock (credentials) credentials.Remove(Key(uri, authenticationType));
        }

        public void ClearCredentialsAndCookies()
        {
            // Only the credentials are cleared, since this stub keeps no cookies, unlike the
            // library's client, which also empties its cookie container here.
            lock (credentials) credentials.Clear();
        }

        /// <summary>
        /// Points the client at the account's own address and presents the access token there, as
        /// the whole token: the one this client already holds with the same access token, else the
        /// one the store issued, so that it can be refreshed.
        /// </summary>
        public void InitSession(Uri baseUri, string accessToken)
        {
            OAuthToken known = null;
            lock (credentials)
            {
                foreach (var credential in credentials.Values)
                {
                    if (credential is OAuth2Credential oauth && oauth.OAuthToken?.AccessToken == accessToken)
                        known = oauth.OAuthToken;
                }
            }
            BaseUri = baseUri;
            AddOAuthCredentials(known ?? (Provider as IIssuedTokens)?.FindIssued(accessToken)
                ?? new OAuthToken { AccessToken = accessToken, ExpirationDate = DateTimeOffset.MaxValue });
        }

        public IUploader GetFileUploader(UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null, int? expirationDays = null) =>
            new FileUploader(this, request, stream, config ?? new FileUploaderConfig(), expirationDays);

        /// <summary>
        /// The upload state is ignored in this stub, so the upload starts again from the beginning
        /// of the stream, unlike the library, which uses the given state to resume the interrupted
        /// upload.
        /// </summary>
        public IUploader GetFileUploader(ActiveUploadState state, UploadSpecificationRequest request, Stream stream, FileUploaderConfig config = null, int? expirationDays = null) =>
            GetFileUploader(request, stream, config, expirationDays);

        public virtual Task ExecuteAsync(IQuery query, CancellationToken token = default) => Provider.ExecuteAsync(query, token);

        public virtual Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = default) where T : class => Provider.ExecuteAsync(query, token);

        /// <summary>The request provider lives in the internal assembly and is loaded on first use.</summary>
        IRequestProvider Provider
        {
            get
            {
                if (provider == null)
                {
                    var type = Type.GetType(ProviderTypeName, true);
                    provider = (IRequestProvider)Activator.CreateInstance(type, this);
                }
                return provider;
            }
        }
    }

    public class InternalShareFileClient : ShareFileClient, IInternalShareFileClient
    {
        public InternalShareFileClient(string baseUri, Configuration configuration = null) : base(baseUri, configuration)
        {
            ConnectorSSO = new ConnectorSSOEntity(this);
            DsAuth = new DsAuthEntity(this);
            EncryptedEmails = new EncryptedEmailsEntity(this);
            Workflows = new WorkflowsEntity(this);
        }

        public ConnectorSSOEntity ConnectorSSO { get; }
        public DsAuthEntity DsAuth { get; }
        public EncryptedEmailsEntity EncryptedEmails { get; }
        public WorkflowsEntity Workflows { get; }
    }
}
