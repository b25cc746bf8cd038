// Stands in for the cloud API client (ShareFile.Api.Client): the entity groups that build queries.
using System;
using System.Collections.Generic;
using System.IO;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;

namespace ShareFile.Api.Client.Entities
{
    public abstract class EntityBase
    {
        protected EntityBase(IShareFileClient client, string entity)
        {
            Client = client;
            Entity = entity;
        }

        protected IShareFileClient Client { get; }
        protected string Entity { get; }

        protected Query<T> Query<T>(string action = null, Uri ids = null, object body = null) where T : class =>
            new Query<T>(Client, Entity, action) { IdsUri = ids, Body = body };

        /// <summary>The url of an entity by id under the client's base address.</summary>
        protected Uri EntityUri(string id) => new Uri(Client.BaseUri.AbsoluteUri.TrimEnd('/') + "/" + Entity + "(" + id + ")");
    }

    public class ItemsEntity : EntityBase
    {
        public ItemsEntity(IShareFileClient client) : base(client, "Items") { }

        public Uri GetAlias(ItemAlias alias) => EntityUri(alias.ToString().ToLowerInvariant());

        public Uri GetAlias(string alias) => EntityUri(alias);

        /// <summary>
        /// The includeDeleted argument is ignored in this stub, so deleted items are asked for the
        /// same way either way; the library's Items.Get sends it to the service as the
        /// includeDeleted query option.
        /// </summary>
        public IQuery<Item> Get(Uri url, bool includeDeleted = false) => Query<Item>(null, url);

        public IQuery<ODataFeed<Item>> GetChildren(Uri url, bool showHidden = false, ItemOrderingMode orderingMode = ItemOrderingMode.Default)
        {
            var query = Query<ODataFeed<Item>>("Children", url);
            query.QueryStrings["showHidden"] = showHidden.ToString();
            query.QueryStrings["orderingMode"] = orderingMode.ToString();
            return query;
        }

        /// <summary>The file's content; the caller disposes the stream.</summary>
        public IQuery<Stream> Download(Uri url) => Query<Stream>("Download", url);

        /// <summary>The signed-in user's most recently changed files, newest first, at most count.</summary>
        public IQuery<ODataFeed<Item>> GetRecentFiles(int count)
        {
            var query = Query<ODataFeed<Item>>("RecentFiles");
            query.QueryStrings["count"] = count.ToString();
            return query;
        }

        public IQuery<ODataFeed<Item>> CheckIfPreviewable(Uri parentUrl, IEnumerable<Item> items) =>
            Query<ODataFeed<Item>>("CheckIfPreviewable", parentUrl, items);
    }

    public class UsersEntity : EntityBase
    {
        public UsersEntity(IShareFileClient client) : base(client, "Users") { }

        public IQuery<AccountUser> Get() => Query<AccountUser>();

        public IQuery<ODataFeed<Item>> GetTopFolders() => Query<ODataFeed<Item>>("TopFolders");
    }

    public class AccountsEntity : EntityBase
    {
        public AccountsEntity(IShareFileClient client) : base(client, "Accounts") { }

        public IQuery<Account> Get() => Query<Account>();

        public IQuery<DiskSpace> GetDiskSpace() => Query<DiskSpace>("DiskSpace");

        public IQuery<OutlookInformation> GetOutlookInformation() => Query<OutlookInformation>("OutlookInformation");
    }

    public class SharesEntity : EntityBase
    {
        public SharesEntity(IShareFileClient client) : base(client, "Shares") { }

        public IQuery<Share> Create(Share share, bool notify = false)
        {
            var query = Query<Share>("Create", null, share);
            query.QueryStrings["notify"] = notify.ToString();
            return query;
        }

        /// <summary>
        /// The notify argument is ignored in this stub and no notify query option is set, unlike
        /// Create above and unlike the library, which passes it on to the service.
        /// </summary>
        public IQuery<ShareAlias> CreateAlias(Uri shareUrl, ShareAlias alias, bool notify = false) => Query<ShareAlias>("CreateAlias", shareUrl, alias);
        public IQuery<Share> Get(Uri url) => Query<Share>(null, url);

        public IQuery Delete(Uri url) => new Query(Client, Entity, "Delete") { IdsUri = url };
    }

    public class SessionsEntity : EntityBase
    {
        public SessionsEntity(IShareFileClient client) : base(client, "Sessions") { }

        public IQuery<Session> Get() => Query<Session>();
    }

    public class CapabilitiesEntity : EntityBase
    {
        public CapabilitiesEntity(IShareFileClient client) : base(client, "Capabilities") { }

        public IQuery<ODataFeed<Capability>> Get() => Query<ODataFeed<Capability>>();
    }

    public class ConnectorSSOEntity : EntityBase
    {
        public ConnectorSSOEntity(IShareFileClient client) : base(client, "ConnectorSSO") { }

        public IQuery<ConnectorSSOResult> Create(DsAuthContext context) => Query<ConnectorSSOResult>("Create", null, context);

        public IQuery ExchangeCwcTicket(ConnectorSSOResult result) =>
            new Query(Client, Entity, "ExchangeCwcTicket") { Body = result };
    }

    public class DsAuthEntity : EntityBase
    {
        public DsAuthEntity(IShareFileClient client) : base(client, "DsAuth") { }

        public IQuery<OAuthTokenMetadata> CreateOAuthToken(DsAuthContext context) => Query<OAuthTokenMetadata>("CreateOAuthToken", null, context);
    }

    public class EncryptedEmailsEntity : EntityBase
    {
        public EncryptedEmailsEntity(IShareFileClient client) : base(client, "EncryptedEmails") { }

        /// <summary>An encrypted email by its api url or by the link recipients open.</summary>
        public IQuery<EncryptedEmail> Get(Uri url) => Query<EncryptedEmail>(null, url);

        public IQuery<EncryptedEmail> Create(EncryptedEmail email) => Query<EncryptedEmail>("Create", null, email);

        public IQuery<EncryptedEmail> Complete(Uri url, EncryptedEmailSendParams parameters) => Query<EncryptedEmail>("Complete", url, parameters);
    }

    public class WorkflowsEntity : EntityBase
    {
        public WorkflowsEntity(IShareFileClient client) : base(client, "Workflows") { }

        public IQuery<Workflow> CreateApproval(Uri itemUrl, CreateWorkflowParams parameters) => Query<Workflow>("CreateApproval", itemUrl, parameters);

        public IQuery<Workflow> CreateFeedback(Uri itemUrl, CreateWorkflowParams parameters) => Query<Workflow>("CreateFeedback", itemUrl, parameters);
    }
}
