// Stands in for the cloud API client (ShareFile.Api.Client.Internal): runs each query against the store on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ShareFile.Api.Client.Credentials;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Security.Authentication.OAuth2;
using ShareFile.Api.Client.Transfers;
using ShareFile.Api.Client.Requests;

namespace ShareFile.Api.Client.Requests.Providers
{
    /// <summary>
    /// Answers the queries the entity groups build (entity + action + url + body) from
    /// <see cref="CloudStore"/>. Every request except the token endpoints must carry a bearer
    /// token the store issued and that has not expired.
    /// </summary>
    public class RequestProvider : IRequestProvider, IIssuedTokens
    {
        const string RootId = "top";
        const long TokenLifetimeSeconds = 8 * 60 * 60;
        static readonly Regex ItemIdPattern = new Regex(@"Items\(([^)]+)\)", RegexOptions.IgnoreCase);
        static readonly Regex EncryptedEmailIdPattern = new Regex(@"EncryptedEmails\(([A-Za-z0-9]+)\)", RegexOptions.IgnoreCase);
        static readonly Regex EncryptedEmailLinkPattern = new Regex(@"/ee-([A-Za-z0-9]+)$", RegexOptions.IgnoreCase);
        static readonly Regex ShareIdPattern = new Regex(@"Shares\(([A-Za-z0-9_]+)\)", RegexOptions.IgnoreCase);
        const string EncryptedEmailsFolder = ".encrypted-emails";
        static readonly string[] PreviewableExtensions =
        {
            ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".txt", ".rtf", ".csv", ".odt", ".ods", ".odp",
            ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".htm", ".html", ".xml", ".msg", ".eml",
        };

        readonly ShareFileClient client;

        public RequestProvider(ShareFileClient client)
        {
            this.client = client;
        }

        public Task ExecuteAsync(IQuery query, CancellationToken token = default) =>
            Task.Run(() => Execute((QueryBase)query, token), token);

        public async Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = default) where T : class =>
            (T)await Task.Run(() => Execute((QueryBase)query, token), token).ConfigureAwait(false);

        /// <summary>
        /// The cancellation token is checked only while an upload copies its stream; every other
        /// request runs to the end whatever the token, unlike the library, which hands the token to
        /// the HTTP call it makes for each query.
        /// </summary>
        object Execute(QueryBase q, CancellationToken token)
        {
            switch (q.Entity)
            {
                case "OAuth": return OAuthToken(q);
                case "DsAuth": return DsAuthToken(q);
                case null: return ConnectorToken(q);
                case "ConnectorSSO" when q.Action == "ExchangeCwcTicket": return ExchangeCwcTicket(q);
                case "Items" when q.Action == "Upload" && ShareIdPattern.IsMatch(((FileUploader)q.Body).Request.Parent?.AbsoluteUri ?? string.Empty):
                    return UploadToRequestShare(q, token);
            }

            var user = Authenticate(q);
            switch (q.Entity + "/" + q.Action)
            {
                case "Items/": return GetItem(q.IdsUri);
                case "Items/Children": return GetChildren(q);
                case "Items/RecentFiles": return GetRecentFiles(q);
                case "Items/CheckIfPreviewable": return CheckIfPreviewable(q);
                case "Items/Download": return Download(q);
                case "Items/Upload": return Upload(q, RelativePath(((FileUploader)q.Body).Request.Parent), token);
                case "Users/": return user;
                case "Users/TopFolders": return new ODataFeed<Item> { Feed = new List<Item> { GetItem(EntityUri("Items", RootId)) } };
                case "Accounts/": return CloudStore.Read(d => d.Account);
                case "Accounts/DiskSpace": return CloudStore.Read(d => d.DiskSpace);
                case "Accounts/OutlookInformation": return CloudStore.Read(d => d.OutlookInformation);
                case "Capabilities/": return Capabilities();
                case "Sessions/": return CreateSession();
                case "Shares/Create": return CreateShare(q);
                case "Shares/CreateAlias": return CreateAlias(q);
                case "Shares/": return CloudStore.Read(d => FindShare(d, q.IdsUri));
                case "Shares/Delete": return CloudStore.Update(d => (object)d.Shares.Remove(FindShare(d, q.IdsUri)));
                case "Workflows/CreateApproval": return CreateWorkflow(q, WorkflowType.Approval);
                case "Workflows/CreateFeedback": return CreateWorkflow(q, WorkflowType.Feedback);
                case "EncryptedEmails/": return GetEncryptedEmail(q);
                case "EncryptedEmails/Create": return CreateEncryptedEmail(q);
                case "EncryptedEmails/Complete": return CompleteEncryptedEmail(q);
                case "ConnectorSSO/Create": return CreateConnectorSso();
            }
            // A query whose entity and action are not in the lists above fails here with NotFound,
            // even where the ShareFile API would serve it; the library sends any query it is given
            // to the service.
            throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No such request: {q.Entity} {q.Action}");
        }

        #region Tokens

        /// <summary>
        /// The request's bearer token: an Authorization header set on the query, otherwise the
        /// client's Bearer credential for the request's host. Unknown or expired tokens are refused.
        /// </summary>
        AccountUser Authenticate(QueryBase q)
        {
            string accessToken = null;
            if (q.Headers.TryGetValue("Authorization", out var header) && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                accessToken = header.Substring("Bearer ".Length).Trim();
            }
            else
            {
                var credential = client.GetCredential(q.RequestUri, "Bearer");
                accessToken = (credential as OAuth2Credential)?.OAuthToken?.AccessToken ?? credential?.Password;
            }

            var user = CloudStore.Read(d =>
                !string.IsNullOrEmpty(accessToken) && d.Tokens.Any(t => t.AccessToken == accessToken && t.Expires > DateTimeOffset.Now) ? d.User : null);
            if (user == null)
            {
                throw new WebAuthenticationException(
                    string.IsNullOrEmpty(accessToken) ? "No access token was presented." : "The access token is not valid or has expired.",
                    q.RequestUri);
            }
            return user;
        }

        /// <summary>Issues a new token pair and records it.</summary>
        static TokenRecord Issue(StoreData data, string subdomain, string apiControlPlane, string appControlPlane)
        {
            var record = new TokenRecord
            {
                AccessToken = CloudStore.NewSecret(),
                RefreshToken = CloudStore.NewSecret(),
                Expires = DateTimeOffset.Now.AddSeconds(TokenLifetimeSeconds),
                Subdomain = subdomain,
                ApiControlPlane = apiControlPlane,
                ApplicationControlPlane = appControlPlane ?? apiControlPlane,
            };
            data.Tokens.RemoveAll(t => t.Expires < DateTimeOffset.Now.AddDays(-30));
            data.Tokens.Add(record);
            return record;
        }

        /// <summary>Issues a token pair for the account; the subdomain it is issued for is one the account serves from then on.</summary>
        static TokenRecord IssueForAccount(StoreData data, string subdomain, string apiControlPlane, string appControlPlane)
        {
            if (!string.IsNullOrEmpty(subdomain) && !data.Account.Subdomains.Contains(subdomain, StringComparer.OrdinalIgnoreCase))
            {
                data.Account.Subdomains = data.Account.Subdomains.Concat(new[] { subdomain }).ToList();
            }
            return Issue(data, subdomain, apiControlPlane, appControlPlane);
        }

        public OAuthToken FindIssued(string accessToken)
        {
            var record = CloudStore.Read(d => d.Tokens.FirstOrDefault(t => t.AccessToken == accessToken));
            if (record == null)
            {
                return null;
            }
            var token = ToOAuthToken(record);
            token.ExpirationDate = record.Expires;
            return token;
        }

        static OAuthToken ToOAuthToken(TokenRecord record) => new OAuthToken
        {
            AccessToken = record.AccessToken,
            RefreshToken = record.RefreshToken,
            TokenType = "bearer",
            Subdomain = record.Subdomain,
            ApiControlPlane = record.ApiControlPlane,
            ApplicationControlPlane = record.ApplicationControlPlane,
            ExpiresIn = TokenLifetimeSeconds,
        };

        /// <summary>Subdomain and control plane of a host name: "acme.sharefile.com" gives "acme" and "sharefile.com".</summary>
        static (string subdomain, string controlPlane) SplitHost(Uri uri)
        {
            var host = uri.Host;
            int dot = host.IndexOf('.');
            return dot > 0 ? (host.Substring(0, dot), host.Substring(dot + 1)) : (host, host);
        }

        /// <summary>
        /// The token endpoint: a refresh token is swapped for a new pair (the old pair stops
        /// working); an authorization code from the sign-in page or a SAML assertion gets a first pair.
        /// </summary>
        object OAuthToken(QueryBase q)
        {
            q.QueryStrings.TryGetValue("grant_type", out var grantType);
            q.QueryStrings.TryGetValue("grant", out var grant);
            var source = q.Body as OAuthResponseBase;
            var record = CloudStore.Update(d =>
            {
                if (string.IsNullOrEmpty(grant))
                {
                    return null;
                }
                if (grantType == "refresh_token")
                {
                    var old = d.Tokens.FirstOrDefault(t => t.RefreshToken == grant);
                    if (old == null)
                    {
                        return null;
                    }
                    d.Tokens.Remove(old);
                    return IssueForAccount(d, old.Subdomain, old.ApiControlPlane, old.ApplicationControlPlane);
                }
                // An authorization code or SAML assertion is only checked for being non-empty, so
                // any such value gets a token pair here, unlike the ShareFile token endpoint,
                // which refuses codes and assertions it did not issue.
                if (grantType == "authorization_code" || grantType == "saml2_bearer")
                {
                    var (subdomain, controlPlane) = SplitHost(client.BaseUri);
                    return IssueForAccount(d, source?.Subdomain ?? subdomain, source?.ApiControlPlane ?? controlPlane, source?.ApplicationControlPlane);
                }
                return null;
            });
            if (record == null)
            {
                throw new OAuthErrorException(new OAuthError { Error = "invalid_grant", ErrorDescription = $"The {grantType} grant is not valid." });
            }
            return ToOAuthToken(record);
        }

        /// <summary>A workspace sign-in token (DsAuthToken) is swapped for a token pair for the client's account address.</summary>
        object DsAuthToken(QueryBase q)
        {
            var context = (DsAuthContext)q.Body;
            // Any non-empty workspace token is accepted and its content is never checked, unlike
            // the service, which refuses a token it cannot validate.
            if (string.IsNullOrEmpty(context?.DsAuthToken))
            {
                throw new WebAuthenticationException("No workspace token was presented.", q.RequestUri);
            }
            var (subdomain, controlPlane) = SplitHost(q.RequestUri);
            var record = CloudStore.Update(d => IssueForAccount(d, subdomain, controlPlane, null));
            return new OAuthTokenMetadata
            {
                AccessToken = record.AccessToken,
                RefreshToken = record.RefreshToken,
                TokenType = "bearer",
                Subdomain = record.Subdomain,
                ApiCP = record.ApiControlPlane,
                AppCP = record.ApplicationControlPlane,
                ExpiresIn = TokenLifetimeSeconds,
            };
        }

        /// <summary>
        /// A connector's token address (a query with only a url): an authorization code from the
        /// connector's sign-in form gets a token pair.
        /// </summary>
        object ConnectorToken(QueryBase q)
        {
            // Any non-empty code gets a token pair here; the code is not matched against one
            // handed out by a sign-in form.
            if (q.IdsUri == null || !q.QueryStrings.TryGetValue("code", out var code) || string.IsNullOrEmpty(code))
            {
                throw new ODataException(HttpStatusCode.BadRequest, ExceptionReason.Unknown, "An authorization code is required.");
            }
            var (subdomain, controlPlane) = SplitHost(q.IdsUri);
            return ToOAuthToken(CloudStore.Update(d => Issue(d, subdomain, controlPlane, null)));
        }

        ConnectorSSOResult CreateConnectorSso() =>
            CloudStore.Update(d =>
            {
                var key = CloudStore.NewSecret();
                d.ConnectorSsoKeys.Add(key);
                return new ConnectorSSOResult { Id = CloudStore.NewId("sso"), EncryptionKey = key };
            });

        /// <summary>
        /// A key handed out by connector SSO is good for one exchange; it is the sign-in at the
        /// connector, so no bearer token is asked for.
        /// </summary>
        object ExchangeCwcTicket(QueryBase q)
        {
            var key = (q.Body as ConnectorSSOResult)?.EncryptionKey;
            if (!CloudStore.Update(d => key != null && d.ConnectorSsoKeys.Remove(key)))
            {
                throw new WebAuthenticationException("The single sign-on ticket is not valid.", q.RequestUri);
            }
            return null;
        }

        Session CreateSession() =>
            CloudStore.Update(d =>
            {
                var session = new Session { Id = CloudStore.NewId("se") };
                session.url = EntityUri("Sessions", session.Id);
                d.Sessions.Add(session);
                d.Sessions.RemoveRange(0, Math.Max(0, d.Sessions.Count - 20));
                return session;
            });

        #endregion

        #region Items

        Uri EntityUri(string entity, string id) => new Uri(client.BaseUri.AbsoluteUri.TrimEnd('/') + "/" + entity + "(" + id + ")");

        /// <summary>
        /// Ids encode the item's path relative to the root, so renaming or moving a file or folder
        /// gives it a new id; the service keeps an item's id across such changes.
        /// </summary>
        static string ToId(string relativePath, bool folder) =>
            relativePath.Length == 0 ? RootId
                : (folder ? "fo" : "fi") + Convert.ToBase64String(Encoding.UTF8.GetBytes(relativePath)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>Folder the alias names, relative to the root; created on first use.</summary>
        static string AliasPath(string alias)
        {
            switch (alias.ToLowerInvariant())
            {
                case "top":
                case "root":
                case "home": return string.Empty;
                case "filebox":
                case "box": return "File Box";
                case "allshared": return "Shared";
                case "favorites": return "Favorites";
                case "temporaryattachmentsfolder": return "Temporary Attachments";
            }
            return null;
        }

        /// <summary>
        /// Path relative to the root from an item url: Items(id) with an alias or a path-built id;
        /// an encrypted email's url names the folder holding its message and attachments.
        /// </summary>
        static string RelativePath(Uri url)
        {
            var email = url == null ? null : EncryptedEmailIdPattern.Match(url.AbsoluteUri);
            if (email != null && email.Success)
            {
                var folder = EncryptedEmailsFolder + "/" + email.Groups[1].Value;
                Directory.CreateDirectory(FullPath(folder));
                return folder;
            }
            var match = url == null ? null : ItemIdPattern.Matches(url.AbsoluteUri).Cast<Match>().LastOrDefault();
            if (match == null)
            {
                throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"Not an item address: {url}");
            }
            var id = Uri.UnescapeDataString(match.Groups[1].Value).Trim('\'');
            var alias = AliasPath(id);
            if (alias != null)
            {
                if (alias.Length > 0)
                {
                    Directory.CreateDirectory(Path.Combine(CloudStore.Root, alias));
                }
                return alias;
            }
            string path = null;
            if (id.Length > 2 && (id.StartsWith("fo") || id.StartsWith("fi")))
            {
                try
                {
                    var base64 = id.Substring(2).Replace('-', '+').Replace('_', '/');
                    path = Encoding.UTF8.GetString(Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=')));
                }
                catch (FormatException)
                {
                }
            }
            if (path == null || path.Split('/').Any(part => part.Length == 0 || part == "." || part == ".."))
            {
                throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No item with id {id}.");
            }
            return path;
        }

        static string FullPath(string relativePath) =>
            relativePath.Length == 0 ? CloudStore.Root : Path.Combine(CloudStore.Root, relativePath.Replace('/', Path.DirectorySeparatorChar));

        static string ParentPath(string relativePath)
        {
            int slash = relativePath.LastIndexOf('/');
            return slash < 0 ? string.Empty : relativePath.Substring(0, slash);
        }

        Item GetItem(Uri url) => ToItem(RelativePath(url), withParent: true);

        /// <summary>The item at a path: a Folder for a directory, a File for a file.</summary>
        Item ToItem(string relativePath, bool withParent)
        {
            var full = FullPath(relativePath);
            // Every item reports the same fixed local zone with no zone services, where the
            // service reports the zone the item is actually stored in.
            var zone = new Zone { Id = "zlocal", Name = "Local", ZoneServices = ZoneService.None };
            Item item;
            if (Directory.Exists(full))
            {
                item = new Folder
                {
                    Name = relativePath.Length == 0 ? "Personal Folders" : Path.GetFileName(full),
                    Info = new ItemInfo
                    {
                        CanSend = true,
                        CanUpload = true,
                        IsMyHomeFolder = relativePath.Length == 0,
                    },
                    HasRemoteChildren = false,
                    Capabilities = new Models.Capabilities { SecurityScheme = "Bearer" },
                };
            }
            else if (System.IO.File.Exists(full))
            {
                var info = new System.IO.FileInfo(full);
                var expirations = CloudStore.Read(d => d.FileExpirations);
                item = new Models.File
                {
                    Name = info.Name,
                    FileSizeBytes = info.Length,
                    ExpirationDate = expirations.TryGetValue(relativePath, out var expires) ? expires : (DateTime?)null,
                    Info = new ItemInfo { CanSend = true },
                    SemanticPath = "/" + ParentPath(relativePath),
                    VirusStatus = FileVirusStatus.NoActionTaken,
                };
            }
            else
            {
                throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No item at {relativePath}.");
            }

            item.Id = ToId(relativePath, item is Folder);
            item.url = EntityUri("Items", item.Id);
            item.FileName = item.Name;
            item.Zone = zone;
            if (withParent && relativePath.Length > 0)
            {
                var parent = ParentPath(relativePath);
                item.Parent = new Folder { Id = ToId(parent, true), url = EntityUri("Items", ToId(parent, true)), Name = parent.Length == 0 ? "Personal Folders" : Path.GetFileName(parent) };
            }
            return item;
        }

        /// <summary>
        /// Folder contents; names starting with a dot are hidden unless asked for. Folders come
        /// first when ordering by type, then the requested property decides.
        /// </summary>
        ODataFeed<Item> GetChildren(QueryBase q)
        {
            var path = RelativePath(q.IdsUri);
            var full = FullPath(path);
            if (!Directory.Exists(full))
            {
                throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No folder at {path}.");
            }
            q.QueryStrings.TryGetValue("showHidden", out var showHidden);
            q.QueryStrings.TryGetValue("orderingMode", out var orderingMode);
            var children = Directory.EnumerateFileSystemEntries(full)
                .Where(entry => showHidden == bool.TrueString || !Path.GetFileName(entry).StartsWith("."))
                .Select(entry => ToItem((path.Length == 0 ? string.Empty : path + "/") + Path.GetFileName(entry), withParent: true))
                .OrderBy(item => orderingMode == nameof(ItemOrderingMode.OrderByType) && !(item is Folder) ? 1 : 0);
            if (q.OrderByProperty != null)
            {
                var property = typeof(Item).GetProperty(q.OrderByProperty);
                Func<Item, object> key = item => property?.GetValue(item);
                children = q.OrderDirection == SortDirection.Ascending ? children.ThenBy(key) : children.ThenByDescending(key);
            }
            return new ODataFeed<Item> { Feed = children.ToList() };
        }

        /// <summary>The files changed last, newest first; files under hidden names (starting with a dot) are left out.</summary>
        ODataFeed<Item> GetRecentFiles(QueryBase q)
        {
            q.QueryStrings.TryGetValue("count", out var countText);
            int.TryParse(countText, out var count);
            var root = CloudStore.Root;
            var files = new DirectoryInfo(root).EnumerateFiles("*", SearchOption.AllDirectories)
                .Select(file => new { file, relative = file.FullName.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/') })
                .Where(f => !f.relative.Split('/').Any(part => part.StartsWith(".")))
                .OrderByDescending(f => f.file.LastWriteTimeUtc)
                .Take(count > 0 ? count : int.MaxValue)
                .Select(f => ToItem(f.relative, withParent: true))
                .ToList();
            return new ODataFeed<Item> { Feed = files };
        }

        /// <summary>Files can be shown as view-only when their type can be previewed; the first one that cannot is refused.</summary>
        ODataFeed<Item> CheckIfPreviewable(QueryBase q)
        {
            var items = ((IEnumerable<Item>)q.Body).ToList();
            foreach (var item in items)
            {
                var name = item.FileName ?? item.Name ?? (item.url != null ? ToItem(RelativePath(item.url), false).Name : null);
                if (!PreviewableExtensions.Contains(Path.GetExtension(name ?? string.Empty).ToLowerInvariant()))
                {
                    throw new ODataException(HttpStatusCode.BadRequest, ExceptionReason.Restricted, $"'{name}' cannot be shown as view-only.");
                }
            }
            return new ODataFeed<Item> { Feed = items };
        }

        /// <summary>Opens a file for reading.</summary>
        Stream Download(QueryBase q)
        {
            var path = RelativePath(q.IdsUri);
            if (!System.IO.File.Exists(FullPath(path)))
            {
                throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No file at {path}.");
            }
            return new FileStream(FullPath(path), FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// Writes the uploader's stream into the parent folder in parts, reporting progress after
        /// each, and records the file's expiry.
        /// </summary>
        UploadResponse Upload(QueryBase q, string parent, CancellationToken token)
        {
            var uploader = (FileUploader)q.Body;
            if (!Directory.Exists(FullPath(parent)))
            {
                throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No folder at {parent}.");
            }
            var name = Path.GetFileName(uploader.Request.FileName ?? string.Empty);
            if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ODataException(HttpStatusCode.Forbidden, ExceptionReason.UploadFileNameNotAllowed, $"The file name '{uploader.Request.FileName}' is not allowed.");
            }

            var relative = (parent.Length == 0 ? string.Empty : parent + "/") + name;
            // The whole stream is copied to disk in one loop, with no upload address requested and
            // no parts sent over HTTP as the library's uploaders do. The part size only sets the
            // buffer, with a floor of 4096 bytes: an InitialPartSize of 1000 gives a 4096-byte
            // buffer, and no part configuration gives 4 MiB.
            var partSize = Math.Max(4096, uploader.Config.PartConfig?.InitialPartSize ?? 4 * 1024 * 1024);
            var buffer = new byte[partSize];
            long written = 0;
            var temp = FullPath((parent.Length == 0 ? string.Empty : parent + "/") + "." + name + ".uploading");
            using (var output = System.IO.File.Create(temp))
            {
                int read;
                while ((read = uploader.Stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    token.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read);
                    written += read;
                    uploader.ReportProgress(written);
                }
            }
            if (System.IO.File.Exists(FullPath(relative)))
            {
                System.IO.File.Delete(FullPath(relative));
            }
            System.IO.File.Move(temp, FullPath(relative));
            if (written == 0)
            {
                uploader.ReportProgress(0);
            }

            CloudStore.Update(d =>
            {
                if (uploader.ExpirationDays > 0)
                    d.FileExpirations[relative] = DateTime.UtcNow.AddDays(uploader.ExpirationDays.Value);
                else
                    d.FileExpirations.Remove(relative);
                return true;
            });

            var id = ToId(relative, false);
            return new UploadResponse
            {
                new UploadedFile { Id = id, url = EntityUri("Items", id), FileName = name, Size = written },
            };
        }

        /// <summary>
        /// An upload into a request share the store holds, taken as its upload link takes it: with
        /// no token, into the share's folder. A share the store does not hold is not found.
        /// </summary>
        UploadResponse UploadToRequestShare(QueryBase q, CancellationToken token)
        {
            var id = ShareIdPattern.Match(((FileUploader)q.Body).Request.Parent.AbsoluteUri).Groups[1].Value;
            var share = CloudStore.Read(d => d.Shares.FirstOrDefault(s => s.Id == id && s.ShareType == ShareType.Request))
                ?? throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No such request share: {id}");
            return Upload(q, RelativePath(share.Parent?.url), token);
        }

        #endregion

        #region Records

        ODataFeed<Capability> Capabilities() =>
            new ODataFeed<Capability>
            {
                Feed = CloudStore.Read(d => d.Capabilities).Select(name => new Capability { Id = name.ToString(), Name = name }).ToList(),
            };

        /// <summary>Link a recipient opens for a record: the account's host with a path naming the record.</summary>
        Uri Link(string prefix, string id) => new Uri(client.BaseUri.GetLeftPart(UriPartial.Authority) + "/" + prefix + "-" + id);

        /// <summary>
        /// Records a share: a send share of existing items, or a request share into an existing
        /// folder. Notify is kept with it.
        /// </summary>
        Share CreateShare(QueryBase q)
        {
            var share = (Share)q.Body;
            if (share.ShareType == ShareType.Send)
            {
                if (share.Items == null || !share.Items.Any())
                {
                    throw new ODataException(HttpStatusCode.BadRequest, ExceptionReason.Unknown, "A send share needs items.");
                }
                share.Items = share.Items.Select(i => ToItem(RelativePath(i.url), false)).ToList();
            }
            else
            {
                var parent = ToItem(RelativePath(share.Parent?.url), false);
                if (!(parent is Folder))
                {
                    throw new ODataException(HttpStatusCode.BadRequest, ExceptionReason.Unknown, "A request share needs a folder.");
                }
                share.Parent = parent;
            }

            share.Id = CloudStore.NewId("s");
            share.url = EntityUri("Shares", share.Id);
            share.Uri = Link(share.ShareType == ShareType.Request ? "r" : "d", share.Id);
            share.Aliases = new List<string>();
            q.QueryStrings.TryGetValue("notify", out var notify);
            // Notify is only stored with the share and no email is sent, while the service emails
            // the recipients when notify is true.
            share.Notify = notify == bool.TrueString;
            CloudStore.Update(d => { d.Shares.Add(share); return share; });
            return share;
        }

        /// <summary>The recorded share at this address; an unknown (e.g. deleted) share is not found.</summary>
        static Share FindShare(StoreData data, Uri url) =>
            data.Shares.FirstOrDefault(s => url != null && string.Equals(s.url?.AbsoluteUri, url.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            ?? throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No such share: {url}");

        /// <summary>Records an approval or feedback workflow on an existing item, with its shareable link.</summary>
        Workflow CreateWorkflow(QueryBase q, WorkflowType type)
        {
            var parameters = (CreateWorkflowParams)q.Body;
            var item = ToItem(RelativePath(q.IdsUri), false);
            var participants = parameters.Participants?.ToList() ?? new List<WorkflowParticipant>();
            if (!participants.Any(p => p.Role == WorkflowRole.Assignee))
            {
                throw new ODataException(HttpStatusCode.BadRequest, ExceptionReason.Unknown, "A workflow needs at least one assignee.");
            }
            var workflow = new Workflow
            {
                Id = CloudStore.NewId("wf"),
                WorkflowType = type,
                Item = item,
                Due = parameters.Due,
                Message = parameters.Message,
                RestartOnNewVersion = parameters.RestartOnNewVersion,
                DistributionMethod = parameters.DistributionMethod,
                Participants = participants,
            };
            workflow.url = EntityUri("Workflows", workflow.Id);
            workflow.ShareableLinkUrl = Link("wf", workflow.Id);
            return CloudStore.Update(d => { d.Workflows.Add(workflow); return workflow; });
        }

        /// <summary>Records a new encrypted email; uploads to its url go to its own folder.</summary>
        EncryptedEmail CreateEncryptedEmail(QueryBase q)
        {
            var email = (EncryptedEmail)q.Body ?? new EncryptedEmail();
            email.Id = CloudStore.NewId("ee");
            email.url = EntityUri("EncryptedEmails", email.Id);
            email.Uri = Link("ee", email.Id);
            email.IsComplete = false;
            return CloudStore.Update(d => { d.EncryptedEmails.Add(email); return email; });
        }

        /// <summary>A recorded encrypted email, found by its api url or by its link.</summary>
        EncryptedEmail GetEncryptedEmail(QueryBase q)
        {
            var address = q.IdsUri?.AbsoluteUri ?? string.Empty;
            var match = EncryptedEmailIdPattern.Match(address);
            if (!match.Success)
            {
                match = EncryptedEmailLinkPattern.Match(address.TrimEnd('/'));
            }
            var email = CloudStore.Read(d => d.EncryptedEmails.FirstOrDefault(e => match.Success && e.Id == match.Groups[1].Value));
            return email ?? throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No encrypted email at {address}.");
        }

        /// <summary>Completes a recorded encrypted email: its message item and attachments must exist.</summary>
        EncryptedEmail CompleteEncryptedEmail(QueryBase q)
        {
            var parameters = (EncryptedEmailSendParams)q.Body;
            var match = EncryptedEmailIdPattern.Match(q.IdsUri?.AbsoluteUri ?? string.Empty);
            var message = ToItem(RelativePath(parameters.Message?.url), false);
            var attachments = (parameters.Attachments ?? Enumerable.Empty<Item>()).Select(a => ToItem(RelativePath(a.url), false)).ToList();
            var completed = CloudStore.Update(d =>
            {
                var email = d.EncryptedEmails.FirstOrDefault(e => match.Success && e.Id == match.Groups[1].Value);
                if (email != null)
                {
                    email.Message = message;
                    email.Attachments = attachments;
                    email.IsComplete = true;
                }
                return email;
            });
            return completed ?? throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No encrypted email at {q.IdsUri}.");
        }

        /// <summary>Adds a recipient address to a recorded share.</summary>
        ShareAlias CreateAlias(QueryBase q)
        {
            var alias = (ShareAlias)q.Body;
            var match = ShareIdPattern.Match(q.IdsUri?.AbsoluteUri ?? string.Empty);
            if (string.IsNullOrWhiteSpace(alias?.Email))
            {
                throw new ODataException(HttpStatusCode.BadRequest, ExceptionReason.Unknown, "An alias needs an email address.");
            }
            var share = CloudStore.Update(d =>
            {
                var found = d.Shares.FirstOrDefault(sh => match.Success && sh.Id == match.Groups[1].Value);
                if (found != null && !found.Aliases.Contains(alias.Email, StringComparer.OrdinalIgnoreCase))
                {
                    found.Aliases.Add(alias.Email);
                }
                return found;
            });
            if (share == null)
            {
                throw new ODataException(HttpStatusCode.NotFound, ExceptionReason.NotFound, $"No share at {q.IdsUri}.");
            }
            alias.Id = CloudStore.NewId("al");
            alias.url = new Uri(share.url.AbsoluteUri + "/Aliases(" + alias.Id + ")");
            return alias;
        }

        #endregion
    }
}
