using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.Threading
{
	/// <summary>
	/// Waits for wait handles without blocking a thread.
	/// </summary>
	public static class WaitHandleExtension
	{
		/// <summary>
		/// Completes with true when the handle is signalled, with false when the timeout passes first; cancelling
		/// the token fails the task with an OperationCanceledException.
		/// </summary>
		public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout, CancellationToken cancellationToken)
		{
			var completion = new TaskCompletionSource<bool>();
			RegisteredWaitHandle registration = ThreadPool.RegisterWaitForSingleObject(
				handle,
				(state, timedOut) => completion.TrySetResult(!timedOut),
				null,
				timeout,
				true);
			CancellationTokenRegistration cancellation = cancellationToken.Register(() => completion.TrySetCanceled(cancellationToken));
			completion.Task.ContinueWith(_ =>
			{
				registration.Unregister(null);
				cancellation.Dispose();
			}, TaskScheduler.Default);
			return completion.Task;
		}
	}
}
