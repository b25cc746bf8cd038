/*
 * Holds select and expand expressions over an OData model type and applies them in list order to a
 * ShareFile query.
 */
using AddinExpress.OL;
using ShareFile.Api.Client;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Extensions;
using ShareFile.Api.Client.Models;
using ShareFile.Api.Client.Requests;
using ShareFile.Api.Client.Security.Authentication;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using Tidbits;

namespace Mitero.Fetchers
{
    internal class SelectExpandList<T> : List<Expression<Func<T, object>>> where T : ODataObject
    {
        // Applies every select/expand expression in the list, one after another, to the given query.
        public IQuery<U> ApplyTo<U>(IQuery<U> query) where U : class
        {
            // Reassigning the captured query chains each call onto the previous result; an empty
            // list returns the query unchanged.
            ForEach(s => { query = query.ApplySelectsAndExpands(s); });
            return query;
        }
    }
}
