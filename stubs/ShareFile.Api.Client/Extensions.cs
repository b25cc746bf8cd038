// Stands in for the cloud API client (ShareFile.Api.Client): extension helpers on queries, entities and models.
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ShareFile.Api.Client.Entities;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;

namespace ShareFile.Api.Client.Extensions
{
    public static class QueryExtensions
    {
        /// <summary>
        /// Turns a property path such as i => i.Parent.Zone.Id into an expand of "Parent/Zone" and
        /// a select of "Parent/Zone/Id".
        /// </summary>
        public static IQuery<U> ApplySelectsAndExpands<T, U>(this IQuery<U> query, Expression<Func<T, object>> path) where U : class
        {
            Expression body = path.Body is UnaryExpression unary ? unary.Operand : path.Body;
            string select = null;
            while (body is MemberExpression member)
            {
                select = select == null ? member.Member.Name : member.Member.Name + "/" + select;
                body = member.Expression;
            }
            if (select == null)
            {
                return query;
            }
            int slash = select.LastIndexOf('/');
            if (slash > 0)
            {
                query = query.Expand(select.Substring(0, slash));
            }
            return query.Select(select);
        }
    }

    public static class ItemsEntityExtensions
    {
        /// <summary>Gets an item by its id under the client's base address.</summary>
        public static Task<Item> GetItemAsync(this ItemsEntity items, string id) => items.Get(items.GetAlias(id)).ExecuteAsync();
    }

    public static class ODataObjectExtensions
    {
        /// <summary>The object's url.</summary>
        public static Uri GetUri(this ODataObject obj) => obj.url;
    }
}
