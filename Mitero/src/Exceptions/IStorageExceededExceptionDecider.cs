/*
 * Returns true when a given exception counts as a storage-exceeded error.
 */
using System;

namespace Mitero.Exceptions
{
    public interface IStorageExceededExceptionDecider
    {
        bool IsStorageExceededException(Exception exception);
    }
}
