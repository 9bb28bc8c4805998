using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Brarebex.Threading
{
	/// <summary>
	/// Processes queued items in the background, one batch at a time. Items queued while a batch runs are
	/// collected into the next batch, so the processor never runs twice at the same time.
	/// </summary>
	/// <typeparam name="T">The type of the items.</typeparam>
	public sealed class AsyncRunner<T>
	{
		private readonly Func<IEnumerable<T>, Task> _Processor;
		private readonly object _SyncRoot = new object();
		private List<T> _Pending = new List<T>();
		private Task _Worker = Task.CompletedTask;
		private bool _IsRunning;

		public AsyncRunner(Func<IEnumerable<T>, Task> processor)
		{
			_Processor = processor ?? throw new ArgumentNullException(nameof(processor));
		}

		/// <summary>
		/// Queues the items and starts the background processing if it is not running yet.
		/// </summary>
		public void Process(IEnumerable<T> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			List<T> newItems = items.ToList();
			if (newItems.Count == 0)
			{
				return;
			}

			lock (_SyncRoot)
			{
				_Pending.AddRange(newItems);
				if (!_IsRunning)
				{
					_IsRunning = true;
					_Worker = Task.Run(RunAsync);
				}
			}
		}

		/// <summary>
		/// Completes when all items queued so far have been processed. A batch whose processing failed makes the
		/// returned task fail with the exceptions of that run.
		/// </summary>
		public Task WaitForCompletionAsync()
		{
			lock (_SyncRoot)
			{
				return _Worker;
			}
		}

		private async Task RunAsync()
		{
			var errors = new List<Exception>();
			while (true)
			{
				List<T> batch;
				lock (_SyncRoot)
				{
					if (_Pending.Count == 0)
					{
						_IsRunning = false;
						break;
					}

					batch = _Pending;
					_Pending = new List<T>();
				}

				try
				{
					await _Processor(batch).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					errors.Add(ex);
				}
			}

			if (errors.Count > 0)
			{
				throw new AggregateException(errors);
			}
		}
	}
}
