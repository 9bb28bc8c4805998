using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.Threading
{
	/// <summary>
	/// A mutual exclusion lock that can be awaited. It is not reentrant: a holder that waits again deadlocks.
	/// </summary>
	/// <example>
	/// <code>using (await _Lock.WaitAsync()) { ... }</code>
	/// </example>
	public sealed class AsyncLock
	{
		private readonly SemaphoreSlim _Semaphore = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Waits until the lock is free and takes it. Disposing the returned object releases the lock.
		/// </summary>
		public async Task<IDisposable> WaitAsync(CancellationToken cancellationToken = default(CancellationToken))
		{
			await _Semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
			return new Releaser(_Semaphore);
		}

		private sealed class Releaser : IDisposable
		{
			private SemaphoreSlim _Semaphore;

			public Releaser(SemaphoreSlim semaphore)
			{
				_Semaphore = semaphore;
			}

			public void Dispose()
			{
				Interlocked.Exchange(ref _Semaphore, null)?.Release();
			}
		}
	}
}
