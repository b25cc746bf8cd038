/*
 * Wraps the outcome of an action as a success, a failure carrying its exception, or a scheduled
 * asynchronous operation; the generic form also carries a result value.
 */
using System;
using System.Diagnostics;

using ShareFile.Api.Client.Exceptions;
using ShareFile.Api.Client.Models;

namespace Mitero.Wpf.Actions
{
    [DebuggerDisplay("Exception: {Exception}")]
	public class ActionResult
	{
		public readonly Exception Exception;

		public readonly ODataFeed<AsyncOperation> AsyncOperations;

		protected ActionResult(Exception exception = null)
		{
			// A scheduled-operation exception counts as success: Exception stays null, so Success
			// and IsAsyncOperation are both true, and a null operation list becomes an empty feed.
			if (exception is AsyncOperationScheduledException scheduledException) {
				AsyncOperations = scheduledException.ScheduledOperations ??
				                  new ODataFeed<AsyncOperation>();
			}
			else {
				Exception = exception;
			}
		}

		public bool Success => Exception == null;

		public bool IsAsyncOperation => AsyncOperations != null;

		public static ActionResult Create(Exception exception = null)
			=> new ActionResult(exception);

		public static ActionResult<T> Create<T>(T result, Exception exception = null)
			=> new ActionResult<T>(result, exception);

		public static ActionResult<T> Create<T>(Exception exception = null)
			=> new ActionResult<T>(default(T), exception);
	}

    [DebuggerDisplay("Success: {Success}")]
    public class ActionResult<T> : ActionResult
	{
		public readonly T Result;

		internal ActionResult(T result, Exception exception)
			: base(exception)
		{
			Result = result;
		}

		public static ActionResult<T> Create(T result) => new ActionResult<T>(result, null);

		/// <summary>
		/// Without a result, Result takes the default of T, such as null for reference types.
		/// </summary>
		public static new ActionResult<T> Create(Exception exception = null) => new ActionResult<T>(default(T), exception);
	}

}
