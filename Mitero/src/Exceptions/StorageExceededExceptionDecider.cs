using System;
using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;

namespace Mitero.Exceptions
{
    /// <summary>
    /// The service refuses a request over the account's storage quota with an OData error whose
    /// reason is one of the account-size reasons; a wrapped error counts as well.
    /// </summary>
    public class StorageExceededExceptionDecider : IStorageExceededExceptionDecider
    {
        public bool IsStorageExceededException(Exception exception)
        {
            for (var ex = exception; ex != null; ex = ex.InnerException)
            {
                if (ex is ODataException odataException
                    && (odataException.ExceptionReason == ExceptionReason.ExceedsAccountSizeLimit
                        || odataException.ExceptionReason == ExceptionReason.ExceedsAccountSizeLimitWithRecommendedAction))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
