// Stand-in for SharpBits.Base (BITS COM wrapper): a download job, transferred over HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SharpBits.Base
{
	/// <summary>
	/// A download job. Resume downloads its files into temporary files beside their local names; Complete moves
	/// them into place, as BITS does. An HTTP error status ends in Error, a failed connection in TransientError.
	/// </summary>
	public class BitsJob : IDisposable
	{
		private const string TemporarySuffix = ".bitstmp";

		private static readonly HttpClient _Client = new HttpClient();

		private readonly BitsManager _Manager;
		private readonly List<BitsFile> _Files = new List<BitsFile>();
		private CancellationTokenSource _Cancellation;

		internal BitsJob(BitsManager manager, string displayName)
		{
			_Manager = manager;
			DisplayName = displayName;
			JobId = Guid.NewGuid();
			State = JobState.Suspended;
		}

		public event EventHandler<JobNotificationEventArgs> OnJobModified;

		public event EventHandler<ErrorNotificationEventArgs> OnJobError;

		public event EventHandler<JobNotificationEventArgs> OnJobTransferred;

		public Guid JobId { get; }

		public string DisplayName { get; set; }

		/// <summary>
		/// This stub never reads Priority, whereas BITS uses a job's priority to schedule its
		/// transfer.
		/// </summary>
		public JobPriority Priority { get; set; } = JobPriority.Normal;

		public JobState State { get; private set; }

		public BitsError Error { get; private set; }

		public ulong ErrorCount { get; private set; }

		public IEnumerable<BitsFile> Files => _Files.ToList();

		public void AddFile(string remoteName, string localName)
		{
			_Files.Add(new BitsFile(remoteName, localName));
		}

		/// <summary>
		/// Starts or restarts the transfer of the files not yet transferred.
		/// </summary>
		public void Resume()
		{
			if (State == JobState.Transferring || State == JobState.Connecting || State == JobState.Transferred ||
				State == JobState.Acknowledged || State == JobState.Cancelled)
			{
				return;
			}

			_Cancellation = new CancellationTokenSource();
			Error = null;
			State = JobState.Connecting;
			CancellationToken token = _Cancellation.Token;
			Task.Run(() => TransferAsync(token));
		}

		private async Task TransferAsync(CancellationToken cancellationToken)
		{
			foreach (BitsFile file in _Files.Where(f => !f.Progress.Completed))
			{
				try
				{
					using (HttpResponseMessage response = await _Client.GetAsync(file.RemoteName, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
					{
						if (!response.IsSuccessStatusCode)
						{
							// BITS reports HTTP errors as 0x80190000 + status code, the job stops in Error.
							Fail(JobState.Error, new BitsError(file, unchecked((int)0x80190000) | (int)response.StatusCode,
								$"HTTP status {(int)response.StatusCode}: {response.ReasonPhrase}", ErrorContext.RemoteFile, "The error occurred while the remote file was being processed."));
							return;
						}

						file.Progress.BytesTotal = (ulong?)response.Content.Headers.ContentLength ?? ulong.MaxValue;
						State = JobState.Transferring;
						OnJobModified?.Invoke(this, new JobNotificationEventArgs());

						// Each Resume writes a file's temporary file again from its first byte,
						// whereas BITS continues a partial download where it stopped.
						using (Stream source = await response.Content.ReadAsStreamAsync())
						using (FileStream target = File.Create(file.LocalName + TemporarySuffix))
						{
							var buffer = new byte[81920];
							int read;
							while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
							{
								await target.WriteAsync(buffer, 0, read, cancellationToken);
								file.Progress.BytesTransferred += (ulong)read;
							}
						}

						file.Progress.BytesTotal = file.Progress.BytesTransferred;
						file.Progress.Completed = true;
					}
				}
				catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
				{
					return;
				}
				catch (HttpRequestException ex)
				{
					// The job stays in TransientError here until Resume is called again, whereas
					// BITS retries a transient error by itself after its retry delay.
					Fail(JobState.TransientError, new BitsError(file, ex.HResult, ex.GetBaseException().Message, ErrorContext.GeneralTransport, "The error occurred in the transport layer."));
					return;
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					Fail(JobState.Error, new BitsError(file, ex.HResult, ex.Message, ErrorContext.LocalFile, "The error occurred while the local file was being processed."));
					return;
				}
				catch (Exception ex)
				{
					_Manager.RaiseInterfaceError(this, ex);
					Fail(JobState.TransientError, new BitsError(file, ex.HResult, ex.Message, ErrorContext.Unknown, "An unknown error occurred."));
					return;
				}
			}

			State = JobState.Transferred;
			OnJobModified?.Invoke(this, new JobNotificationEventArgs());
			OnJobTransferred?.Invoke(this, new JobNotificationEventArgs());
		}

		private void Fail(JobState state, BitsError error)
		{
			Error = error;
			ErrorCount++;
			State = state;
			OnJobError?.Invoke(this, new ErrorNotificationEventArgs(error));
		}

		/// <summary>
		/// Moves the transferred files to their local names and ends the job.
		/// </summary>
		public void Complete()
		{
			// This stub throws unless the job is Transferred, whereas BITS also completes an
			// unfinished job and makes only its fully transferred files available.
			if (State != JobState.Transferred)
			{
				throw new InvalidOperationException($"The job is in state {State}, not transferred.");
			}

			foreach (BitsFile file in _Files)
			{
				if (File.Exists(file.LocalName))
				{
					File.Delete(file.LocalName);
				}

				File.Move(file.LocalName + TemporarySuffix, file.LocalName);
			}

			State = JobState.Acknowledged;
			BitsManager.Remove(this);
		}

		/// <summary>
		/// Stops the transfer, deletes the temporary files and ends the job.
		/// </summary>
		public void Cancel()
		{
			_Cancellation?.Cancel();
			foreach (BitsFile file in _Files)
			{
				try
				{
					File.Delete(file.LocalName + TemporarySuffix);
				}
				catch (IOException)
				{
					// Still held by the stopping transfer.
				}
			}

			State = JobState.Cancelled;
			BitsManager.Remove(this);
		}

		public void Dispose()
		{
		}
	}
}
