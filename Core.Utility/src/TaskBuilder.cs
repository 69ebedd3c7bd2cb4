/*
 * Turns an event-based operation into an awaitable Task. The caller supplies factories that build
 * handlers from a success callback and a failure callback, plus actions that subscribe and
 * unsubscribe them. FromEvent attaches the handlers, starts the operation and awaits a
 * TaskCompletionSource that the handlers complete. The handlers are detached whatever the outcome.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Core.Utility.Exceptions;

namespace Core.Utility
{
	public static class TaskBuilder
	{
		public static Task<TReturn> FromEvent<TReturn, TEventHandler>(
			Action execute,
			Func<Action<TReturn>, Action<Exception>, TEventHandler> completionHandlerFactory,
			Action<TEventHandler> subscribeCompletionHandler,
			Action<TEventHandler> unsubscribeCompletionHandler,
			CancellationToken token = default(CancellationToken)
		)
		{
			// Supplies a reject side whose handler is null and whose subscribe and unsubscribe do
			// nothing, so only the completion handler is attached.
			return FromEvent(
				execute,
				completionHandlerFactory,
				subscribeCompletionHandler,
				unsubscribeCompletionHandler,
				_ => default(object),
				__ => { },
				__ => { },
				token);
		}

		public static async Task<TReturn> FromEvent<TReturn, TEventHandler, TRejectHandler>(
			Action execute,
			Func<Action<TReturn>, Action<Exception>, TEventHandler> getCompleteHandler,
			Action<TEventHandler> subscribeComplete,
			Action<TEventHandler> unsubscribeComplete,
			Func<Action<Exception>, TRejectHandler> getRejectHandler,
			Action<TRejectHandler> subscribeReject,
			Action<TRejectHandler> unsubscribeReject,
			CancellationToken token = default(CancellationToken)
		)
		{
			TaskCompletionSource<TReturn> tcs
				= new TaskCompletionSource<TReturn>();

			Action<TReturn> c = args =>
			{
				// Only the first of result, exception or cancellation settles the task; later
				// calls return false instead of throwing.
				tcs.TrySetResult(args);
			};

			Action<Exception> e = ex =>
			{
				tcs.TrySetException(ex);
			};
			Action<Exception> f = ex =>
			{
				tcs.TrySetException(ex);
			};
			var handler = getCompleteHandler(c, e);
			var rejectHandler = getRejectHandler(f);

			try
			{
				// Handlers are attached before execute runs, so a completion raised synchronously
				// inside execute is still caught.
				subscribeComplete(handler);
				subscribeReject(rejectHandler);

				// Cancelling the token ends the await with a TaskCanceledException; the
				// registration is disposed once the await finishes.
				using (token.Register(
					() => tcs.TrySetCanceled(), useSynchronizationContext: false))
				{
					execute();
					return await tcs.Task;
				}
			}
			finally
			{
				// Runs on success, failure, cancellation or a throwing subscribe, so the event
				// source keeps no reference to the handlers.
				unsubscribeReject(rejectHandler);
				unsubscribeComplete(handler);
			}
		}
	}
}
