// Stands in for the cloud API client (ShareFile.Api.Client): lazy queries built by the entity groups and run by the client.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace ShareFile.Api.Client.Requests
{
    public enum SortDirection { Ascending, Descending }

    public interface IQuery
    {
        Task ExecuteAsync(CancellationToken token = default);
        IQuery WithBaseUri(Uri uri);
    }

    public interface IQuery<T> where T : class
    {
        Task<T> ExecuteAsync(CancellationToken token = default);
        IQuery<T> Select(string select);
        IQuery<T> Select(IEnumerable<string> selects);
        IQuery<T> Expand(string expand);
        IQuery<T> Expand(IEnumerable<string> expands);
        IQuery<T> OrderBy(string property, SortDirection direction);
        IQuery<T> XPath(string xpath);
        IQuery<T> WithBaseUri(Uri uri);
        IQuery<T> AddHeader(string name, string value);
        IQuery<T> WithAuthentication(string scheme);
        IEnumerable<AuthenticationHeaderValue> GetAuthenticationChallenge();
    }

    /// <summary>
    /// What the fluent calls collected; the request provider reads it and answers.
    /// </summary>
    public abstract class QueryBase
    {
        protected QueryBase(IShareFileClient client, string entity = null, string action = null)
        {
            Client = client;
            Entity = entity;
            Action = action;
        }

        public IShareFileClient Client { get; }
        /// <summary>Entity group: Items, Users, Accounts, Shares, ...</summary>
        public string Entity { get; set; }
        /// <summary>What to do with it: Get, Children, Create, ... (null for a plain get).</summary>
        public string Action { get; set; }
        /// <summary>The addressed object, when the request names one by url.</summary>
        public Uri IdsUri { get; set; }
        public Uri BaseUri { get; set; }
        public object Body { get; set; }
        public Dictionary<string, string> QueryStrings { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();
        public List<string> Selects { get; } = new List<string>();
        public List<string> Expands { get; } = new List<string>();
        public string OrderByProperty { get; set; }
        public SortDirection OrderDirection { get; set; }
        public string XPathFilter { get; set; }
        public string AuthenticationScheme { get; set; }
        /// <summary>Challenges of the last refusal, filled in by the provider.</summary>
        public List<AuthenticationHeaderValue> AuthenticationChallenge { get; } = new List<AuthenticationHeaderValue>();

        /// <summary>The url the request goes to.</summary>
        public Uri RequestUri => IdsUri ?? BaseUri ?? Client.BaseUri;

        protected static IEnumerable<string> Split(string list) => list.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0);
    }

    public class Query : QueryBase, IQuery
    {
        public Query(IShareFileClient client, string entity = null, string action = null) : base(client, entity, action) { }

        public Task ExecuteAsync(CancellationToken token = default) => Client.ExecuteAsync(this, token);

        public IQuery WithBaseUri(Uri uri) { BaseUri = uri; return this; }
    }

    public class Query<T> : QueryBase, IQuery<T> where T : class
    {
        public Query(IShareFileClient client, string entity = null, string action = null) : base(client, entity, action) { }

        public Task<T> ExecuteAsync(CancellationToken token = default) => Client.ExecuteAsync(this, token);

        public Query<T> Ids(Uri url) { IdsUri = url; return this; }

        public Query<T> QueryString(string key, string value) { QueryStrings[key] = value; return this; }

        public IQuery<T> Select(string select) { Selects.AddRange(Split(select)); return this; }
        public IQuery<T> Select(IEnumerable<string> selects) { Selects.AddRange(selects); return this; }
        public IQuery<T> Expand(string expand) { Expands.AddRange(Split(expand)); return this; }
        public IQuery<T> Expand(IEnumerable<string> expands) { Expands.AddRange(expands); return this; }
        public IQuery<T> OrderBy(string property, SortDirection direction) { OrderByProperty = property; OrderDirection = direction; return this; }
        public IQuery<T> XPath(string xpath) { XPathFilter = xpath; return this; }
        public IQuery<T> WithBaseUri(Uri uri) { BaseUri = uri; return this; }
        public IQuery<T> AddHeader(string name, string value) { Headers[name] = value; return this; }
        public IQuery<T> WithAuthentication(string scheme) { AuthenticationScheme = scheme; return this; }
        public IEnumerable<AuthenticationHeaderValue> GetAuthenticationChallenge() => AuthenticationChallenge;
    }

    /// <summary>A challenge a server answered with: scheme and its parameter.</summary>
    public class AuthenticationHeader
    {
        public AuthenticationHeader(string scheme, string parameter)
        {
            Scheme = scheme;
            Parameter = parameter;
        }

        public string Scheme { get; }
        public string Parameter { get; }
    }

    public static class Negotiate
    {
        public const string SchemeName = "Negotiate";
    }

    public static class Basic
    {
        public const string SchemeName = "Basic";
    }
}

namespace ShareFile.Api.Client.Requests.Providers
{
    using ShareFile.Api.Client.Requests;

    public interface IRequestProvider
    {
        Task ExecuteAsync(IQuery query, CancellationToken token = default);
        Task<T> ExecuteAsync<T>(IQuery<T> query, CancellationToken token = default) where T : class;
    }

    /// <summary>The store's side of a session: the whole token (refresh token, expiry) for an access token it issued, or null.</summary>
    public interface IIssuedTokens
    {
        Security.Authentication.OAuth2.OAuthToken FindIssued(string accessToken);
    }
}
