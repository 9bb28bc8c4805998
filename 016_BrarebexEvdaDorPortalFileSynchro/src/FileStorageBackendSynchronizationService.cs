/*
 * Runs a background loop that copies files held by other web roles into local storage through BITS
 * downloads. Each pass asks the storage service for local files and asks the intra-role service
 * which remote files are missing. It then reserves those files and builds a queue from the new
 * reservations plus local Ok entries that still carry a remote portal URL. Jobs the BITS manager
 * already holds are handled before new ones, by reading a file id back out of their display name.
 * A finished download is committed and its reservation completed; a remote 404 removes the
 * reservation, and other failures delete the file's folder under the root path before a later
 * retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Portal.Storage;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Text;
using Brarebex.EvdaDor.WebPortal;

using SharpBits.Base;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
	[UsedImplicitly]
	internal class FileStorageBackendSynchronizationService
	{
		// BG_E_HTTP_ERROR_404: the other role no longer has the file.
		private const int BitsHttpNotFound = unchecked((int)0x80190194);

		/// <summary>
		/// Each dependency is resolved only when its Value is first read, so nothing is created
		/// until the loop or a helper needs it.
		/// </summary>
		private readonly Lazy<IIntraWebRoleService> _IntraWebRoleService;
		private readonly Lazy<IBasicWebPortalConfigurationService> _WebPortalConfiguration;
		private readonly Lazy<IStorageService> _StorageService;
		private readonly Lazy<ISecureDataService> _SecureDataService;

		private readonly Trace _Trace;
		/// <summary>
		/// Set by Start before the loop runs. File id X downloads to root/X/X, and
		/// HandleFailedDownload removes root/X as a whole.
		/// </summary>
		private string _RootPath;

		public FileStorageBackendSynchronizationService(
			Trace trace,
			Lazy<IIntraWebRoleService> intraWebRoleService,
			Lazy<IBasicWebPortalConfigurationService> webPortalConfiguration,
			Lazy<IStorageService> storageService,
			[NotNull] Lazy<ISecureDataService> secureDataService)
		{
			_IntraWebRoleService = intraWebRoleService;
			_Trace = trace;
			_WebPortalConfiguration = webPortalConfiguration;
			_StorageService = storageService;
			_SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
		}

		private async Task SynchronizeWithOtherRolesAsync(CancellationToken cancellationToken)
		{
			using (_Trace.StartOperation("Synchronizing with other roles"))
			{
				using (var manager = new BitsManager())
				{
					// BITS interface errors are only traced; they do not end the loop or fail any
					// job task.
					manager.OnInterfaceError += (sender, args) => _Trace.Verbose(
						"An error occurred for BITS job '{0}': {1}",
						args.Job.DisplayName,
						args.Message);
					// Returns before the root directory is created, so a role with no peers leaves
					// the disk untouched.
					if (_IntraWebRoleService.Value.AreOtherRolesPresent == false)
					{
						_Trace.Verbose("Other roles are not configured. Nothing to do.");
						return;
					}

					_Trace.Verbose("Root path is {0}", _RootPath);
					Directory.CreateDirectory(_RootPath);
					var subCancellationTokenSource = new CancellationTokenSource();

					cancellationToken.Register(() => subCancellationTokenSource.Cancel());

					// Each outer pass rebuilds the queue from storage; the inner loop breaks after
					// its one-minute idle wait, which leads to a fresh GetFilesToProcessAsync
					// call.
					while (cancellationToken.IsCancellationRequested == false)
					{
						try
						{
							subCancellationTokenSource = new CancellationTokenSource();
							_Trace.Verbose("Getting files to process");
							var queue = await GetFilesToProcessAsync(subCancellationTokenSource.Token);

							while (true)
							{
								Task<BitsJob> task = null;
								string id = null;
								_Trace.Verbose("Retrieving next job");
								// Jobs left in the BITS manager from earlier work are taken before
								// queued files. Only jobs whose display name yields an id, as set
								// in QueueDownloadJobAsync, are counted.
								var pendingJob = (from job in manager.EnumJobs()
												  let jobId = GetFileIdForJob(job.Value)
												  where jobId.IsNotNullOrEmpty()
												  select new { Id = jobId, Job = job.Value }).FirstOrDefault();
								if (pendingJob?.Id != null && pendingJob?.Job != null)
								{
									id = pendingJob.Id;
									_Trace.Verbose("Processing pending job {0}", id);
									// A suspended job is cancelled and disposed so that the next
									// enumeration no longer returns it.
									if (pendingJob.Job.State == JobState.Suspended)
									{
										_Trace.Verbose("Job is currently suspended and has no associated files. Aborting it.");
										pendingJob.Job.Cancel();
										pendingJob.Job.Dispose();
										continue;
									}

									// A null result means GetTaskForJobAsync cancelled a job that
									// had already failed transiently, so the next job is taken
									// instead.
									task = await GetTaskForJobAsync(pendingJob.Job, cancellationToken);
									if (task == null)
									{
										_Trace.Verbose("Current job has been cancelled. Continuing with the next one.");
										continue;
									}
								}

								if (pendingJob == null)
								{
									if (queue.Count == 0)
									{
										_Trace.Verbose("There are currently no more files to process. Waiting for a while.");

										if (queue.Count == 0)
										{
											// Cancelling the token ends this delay with a
											// TaskCanceledException, which the outer handlers turn
											// into a quiet return.
											await Task.Delay(TimeSpan.FromMinutes(1), subCancellationTokenSource.Token);
											break;
										}
									}

									_Trace.Verbose("Retrieving next job from queue.");
									var job = queue.Dequeue();
									id = job.Id;
									// Files past their lifetime are dropped without being
									// requeued. For example, with a 7-day lifetime, a file created
									// 8 days ago is skipped.
									if (Time.NowWithOffset() - job.Created > _WebPortalConfiguration.Value.DefaultFileLifeTime)
									{
										_Trace.Verbose("The file has exceeded its lifetime and will not be synchronized.");
										continue;
									}

									_Trace.Verbose("Processing job {0}", id);
									try
									{
										// The returned task is awaited further down, and its
										// failures surface through the catch blocks around that
										// await.
										task = QueueDownloadJobAsync(manager, job, subCancellationTokenSource.Token);
									}
									catch (RemoteFileNotFoundException exception)
									{
										await HandleRemoteFileNotFoundAsync(id, exception);
									}
									catch (BitsException ex)
									{
										HandleFailedDownload(id);
										// The file goes to the back of the queue, so the other
										// files are tried before it is retried.
										queue.Enqueue(job);
										TraceFailedBitsJob(id, ex);
										continue;
									}
									catch (Exception ex)
									{
										HandleFailedDownload(id);
										_Trace.ExceptionAsWarning(
											Event.DatabaseSyncFailedUnexpectedly,
											ex,
											"The synchronization process for the job {0} failed unexpectedly. Trying this job again later. Error: {1}",
											job.Id,
											ex.Message);
										queue.Enqueue(job);
										continue;
									}
								}

								try
								{
									_Trace.Verbose("Waiting for job to complete.");
									var job = await task;
									if (job == null)
									{
										continue;
									}

									try
									{
										// A commit failure also clears the file's folder, so the
										// next download starts from an empty directory.
										await CompleteJobAsync(id, job, cancellationToken);
									}
									catch (Exception ex)
									{
										_Trace.ExceptionAsWarning(
											Event.DatabaseSyncFailedUnexpectedly,
											ex,
											"The synchronization process for the job {0} failed unexpectedly. Trying this job again later. Error: {1}",
											id,
											ex.Message);
										HandleFailedDownload(id);
									}
								}
								catch (UnauthorizedAccessException ex)
								{
									_Trace.ExceptionAsWarning(
										Event.DatabaseSyncFailedUnexpectedly,
										ex,
										"The synchronization process for the job {0} failed unexpectedly. Trying this job again later. Error: {1}",
										id,
										ex.Message);
									HandleFailedDownload(id);
								}
								catch (BitsException ex)
								{
									TraceFailedBitsJob(id, ex);
									HandleFailedDownload(id);
								}
								catch (RemoteFileNotFoundException exception)
								{
									// Once the reservation is removed, the file is no longer
									// offered when the queue is next built.
									await HandleRemoteFileNotFoundAsync(id, exception);
								}
							}
						}

						catch (TaskCanceledException)
						{
							return;
						}
						catch (OperationCanceledException)
						{
							return;
						}
						catch (Exception) when (cancellationToken.IsCancellationRequested)
						{
							return;
						}
						catch (Exception ex)
						{
							_Trace.ExceptionAsWarning(
								Event.DatabaseSyncFailed,
								ex,
								"The synchronization process with other Web Portals failed unexpectedly. Retrying in a few minutes. Error: {0}",
								ex.Message);
							// Waits five minutes before the outer loop rebuilds the queue and
							// starts over.
							await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds one multi-line warning from the BITS error. File names are added only when the
		/// error names a file, and progress only when the file reports it. ToStringAndFree hands
		/// the pooled builder back.
		/// </summary>
		private void TraceFailedBitsJob(string id, BitsException exception)
		{
			var sb = PooledStringBuilder.GetInstance();
			var stringBuilder = sb.Builder;

			stringBuilder.AppendLineFormat("The synchronization process for the job '{0}' failed unexpectedly. Trying this job again later.", id);
			stringBuilder.AppendLineFormat("The BITS service failed with error: {0}", exception.Error.Description);
			stringBuilder.AppendLineFormat("Context description: {0}", exception.Error.ContextDescription);
			stringBuilder.AppendLineFormat("Error code: {0}", exception.Error.ErrorCode);
			stringBuilder.AppendLineFormat("Error context: {0}", exception.Error.ErrorContext);

			if (exception.Error.File != null)
			{
				stringBuilder.AppendLineFormat("Local file name: {0}", exception.Error.File.LocalName);
				stringBuilder.AppendLineFormat("Remote file name: {0}", exception.Error.File.RemoteName);

				if (exception.Error.File.Progress != null)
				{
					stringBuilder.AppendLineFormat("Progress: {0}/{1}, completed: {2}", exception.Error.File.Progress.BytesTransferred, exception.Error.File.Progress.BytesTotal, exception.Error.File.Progress.Completed);
				}
			}

			stringBuilder.AppendLineFormat("Error count: {0}", exception.Job.ErrorCount);
			_Trace.Warning(Event.DatabaseSyncFailedUnexpectedly, sb.ToStringAndFree());
		}

		private Task HandleRemoteFileNotFoundAsync(string id, RemoteFileNotFoundException exception)
		{
			_Trace.ExceptionAsVerbose(exception, "File '{0}' not found on remote Web Portal, removing reservation.", id);
			// Uses CancellationToken.None, so the reservation removal is not abandoned when
			// shutdown is requested.
			return _StorageService.Value.RemoveFilesAsync(new [] { id }, CancellationToken.None);
		}

		/// <summary>
		/// Deletes the whole per-file folder recursively; if the folder is missing, nothing
		/// happens.
		/// </summary>
		private void HandleFailedDownload(string id)
		{
			var downloadJobPath = Path.Combine(_RootPath, id);
			if (Directory.Exists(downloadJobPath))
			{
				Directory.Delete(downloadJobPath, true);
			}
		}

		/// <summary>
		/// Local Ok entries with a remote URL come first in the queue, followed by the new
		/// reservations. Only the reservations are deduplicated by Id.
		/// </summary>
		internal async Task<Queue<LargeFileInfo>> GetFilesToProcessAsync(CancellationToken cancellationToken)
		{
			using (_Trace.StartOperation("Getting files to process"))
			{
				_Trace.Verbose("Enumerating local files");
				var localFiles = (await _StorageService.Value.EnumerateFilesAsync(
					null,
					FileEnumerationFilter.WithContent,
					null,
					cancellationToken)
				   ).MaterializeIfRequired();

				_Trace.Verbose("Found {0} local files. Checking other roles.", localFiles.Count);
				var missingFilesOnLocalRole = (await _IntraWebRoleService.Value.GetMissingFilesAsync(localFiles, cancellationToken)).MaterializeIfRequired();

				_Trace.Verbose("Found {0} remote files awaiting synchronization. Creating reservations.", missingFilesOnLocalRole.Count);
				_Trace.Verbose("These files are missing:\n{0}", missingFilesOnLocalRole.Select(e => e.Info.Id).Join("\n"));
				var reservations = (await _StorageService.Value.CreateReservationsAsync(missingFilesOnLocalRole, cancellationToken)).MaterializeIfRequired();

				_Trace.Verbose("Created {0} reservations.", reservations.Count);
				var queue =
					localFiles
					   .Where(e => e.Status == LargeFileStatus.Ok && e.RemoteWebPortalUrl.IsNotNullOrEmpty())
					   .Concat(reservations.Distinct(e => e.Id))
					   .ToQueue();
				_Trace.Verbose("{0} files are awaiting synchronization.", queue.Count);

				return queue;
			}
		}

		/// <summary>
		/// Creates a foreground download job whose display name carries the file id, so
		/// GetFileIdForJob can find it again on a later pass. The double await first waits for the
		/// setup in GetTaskForJobAsync and then for the transfer itself.
		/// </summary>
		private async Task<BitsJob> QueueDownloadJobAsync(BitsManager manager, LargeFileInfo jobMetadata, CancellationToken cancellationToken)
		{
			using (_Trace.StartOperation("Creating BITS job for id {0}.", jobMetadata.Id))
			{
				var job = manager.CreateJob("EvdaDor Synchronization", JobType.Download);
				job.DisplayName = $"EvdaDor Job {jobMetadata.Id}";
				job.Priority = JobPriority.Foreground;

				var downloadJobPath = Path.Combine(_RootPath, jobMetadata.Id);
				if (!Directory.Exists(downloadJobPath))
				{
					Directory.CreateDirectory(downloadJobPath);
				}

				var remoteUrl = CreateRemoteUrl(jobMetadata);
				_Trace.Verbose("Remote URL is: {0}", remoteUrl);

				var destination = Path.Combine(downloadJobPath, jobMetadata.Id);
				_Trace.Verbose("Local path is: {0}", destination);
				job.AddFile(remoteUrl.AbsoluteUri, destination);

				_Trace.Verbose("BITS id for the job is {0}", job.JobId);

				return await await GetTaskForJobAsync(job, cancellationToken);
			}
		}

		private Uri CreateRemoteUrl(LargeFileInfo info)
		{
			// The id is encrypted for synchronization, and UrlTokenEncode turns the bytes into a
			// token that fits in a path segment.
			var encryptedFileId = System.Web.HttpServerUtility.UrlTokenEncode(EncryptedFileId.ForSynchronization(info.Id).Encrypt(_SecureDataService.Value));
			var builder = new UriBuilder(info.RemoteWebPortalUrl);
			if (builder.Path.EndsWith("/") == false)
			{
				builder.Path += "/";
			}

			builder.Path += "File/" + encryptedFileId;
			return builder.Uri;
		}

		/// <summary>
		/// The outer task ends once setup is done, including the one-second check after Resume. The
		/// inner task ends when the job transfers, fails or is cancelled, or it is an already
		/// completed null task for a repeated transient error.
		/// </summary>
		private async Task<Task<BitsJob>> GetTaskForJobAsync(BitsJob job, CancellationToken cancellationToken)
		{
			var tcs = new TaskCompletionSource<BitsJob>();

			switch (job.State)
			{
				case JobState.Transferred:
				{
					_Trace.Verbose("The file has been transferred successfully.");
					tcs.TrySetResult(job);
					break;
				}

				case JobState.Error:
				{
					_Trace.Verbose("An error occured while transferring the file {0}. Error {1} - {2}", job.Error.File?.RemoteName, job.Error.ErrorCode, job.Error.Description);
					// An HTTP 404 becomes RemoteFileNotFoundException, so the caller removes the
					// reservation; any other error becomes a BitsException. The job is then
					// cancelled.
					tcs.TrySetException(job.Error?.ErrorCode == BitsHttpNotFound ? (Exception)new RemoteFileNotFoundException(new Uri(job.Error.File.RemoteName)) : new BitsException(job, job.Error));
					job.Cancel();
					break;
				}

				default:
				{
					if (job.State == JobState.TransientError)
					{
						// A job that has already counted errors is cancelled, and a null result is
						// returned. On the first transient error, only an informational message is
						// written and the job keeps running.
						if (job.ErrorCount > 0)
						{
							_Trace.Verbose(
								"A transient error occured while transferring the file {0}. Error {1} - {2}\nThe BITS service will retry the file at a later time.",
								job.Error.File?.RemoteName,
								job.Error.ErrorCode,
								job.Error.Description);
							job.Cancel();
							return Task.FromResult((BitsJob)null);
						}

						_Trace.Information(
							Event.DatabaseSyncWarnings,
							"A transient error occured while transferring the file {0}. Error {1} - {2}\nThe BITS service will retry the file at a later time. No action on your part is required at this time.",
							job.Error.File?.RemoteName,
							job.Error.ErrorCode,
							job.Error.Description);
					}

					_Trace.Verbose("Job is currently downloading. State: {0}", job.State);
					// Shutdown cancels the inner task even if BITS never raises another event.
					cancellationToken.Register(
						() =>
						{
							tcs.TrySetCanceled();
						});

					// These handlers can fire many times; because each uses TrySet, only the first
					// outcome settles the task.
					job.OnJobModified += (s, e) => ProcessJobModificationOrError(job, cancellationToken, tcs);
					job.OnJobError += (s, e) => ProcessJobModificationOrError(job, cancellationToken, tcs);
					job.OnJobTransferred += (s, e) =>
											{
												_Trace.Verbose("Job was transferred successfully.");
												tcs.TrySetResult(job);
											};

					// A job that is not yet transferring is resumed. If it is still in a failed,
					// suspended or cancelled state one second later, the task fails at once.
					if (job.State != JobState.Transferring)
					{
						_Trace.Verbose("Resuming job.");
						job.Resume();

						await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);

						_Trace.Verbose("Job status is now {0}", job.State);
						if (job.State == JobState.Suspended || job.State == JobState.Error || job.State == JobState.TransientError || job.State == JobState.Cancelled)
						{
							_Trace.Verbose(
								"An error occured while transferring the file {0} It is not in the expected 'Transferring' state. Actual state is {1}."
								+ "Error: {2} - {3}. Context error: {4} - {5}.",
								job.Error?.File?.RemoteName,
								job.State,
								job.Error?.ErrorCode,
								job.Error?.Description,
								job.Error?.ErrorContext,
								job.Error?.ContextDescription);
							tcs.TrySetException(job.Error?.ErrorCode == BitsHttpNotFound ? (Exception)new RemoteFileNotFoundException(new Uri(job.Error.File.RemoteName)) : new BitsException(job, job.Error));
						}
					}

					break;
				}
			}

			return tcs.Task;
		}

		/// <summary>
		/// Called on every modification or error event. Transient and hard errors both fail the
		/// task with a BitsException here, with no 404 mapping.
		/// </summary>
		private void ProcessJobModificationOrError(BitsJob job, CancellationToken cancellationToken, TaskCompletionSource<BitsJob> tcs)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				_Trace.Verbose("Cancellation was requested for {0}.", job.Error.File.RemoteName); 
				tcs.TrySetCanceled();
			}

			if (job.State == JobState.TransientError || job.State == JobState.Error)
			{
				_Trace.Verbose(
					"An error occured while transferring the file {0}. file. Error: {1} - {2}.  Context error: {3} - {4}",
					job.Error.File?.RemoteName,
					job.Error.ErrorCode,
					job.Error.Description,
					job.Error.ErrorContext,
					job.Error.ContextDescription);
				tcs.TrySetException(new BitsException(job, job.Error));
			}
		}

		private Task CompleteJobAsync(string id, BitsJob job, CancellationToken cancellationToken)
		{
			_Trace.Verbose("Completing job {0}", id);
			try
			{
				// Complete makes the downloaded file available at its destination. If it throws,
				// the job is cancelled and an OperationCanceledException reaches the caller's
				// catch, which clears the folder.
				job.Complete();
			}
			catch
			{
				job.Cancel();
				throw new OperationCanceledException();
			}
			finally
			{
				job.Dispose();
			}

			_Trace.Verbose("Updating metadata");
			// The reservation is completed only after the BITS commit has succeeded.
			return _StorageService.Value.CompleteReservationAsync(id, cancellationToken);
		}

		/// <summary>
		/// Returns the eight-character id from a display name such as "EvdaDor Job ABCD1234",
		/// or null when the name does not match or cannot be read.
		/// </summary>
		private string GetFileIdForJob(BitsJob job)
		{
			try
			{
				// The lookbehind needs "EvdaDor Job" and whitespace, followed by exactly eight
				// uppercase letters or digits. "EvdaDor Job ABCD1234" gives ABCD1234, while a
				// lowercase id gives null.
				var match = System.Text.RegularExpressions.Regex.Match(job.DisplayName, @"(?<=EvdaDor Job\s)[A-Z0-9]{8}");
				return match.Success ? match.Value : null;
			}
			catch (NullReferenceException)
			{
				try
				{
					_Trace.Verbose("Displayname of job {0} could be read.", job.JobId);
				}
				catch (NullReferenceException)
				{
					_Trace.Verbose("Neither the Displayname nor the id could be read from a job. Ignoring it.");
				}

				return null;
			}
		}

		/// <summary>
		/// Stores the root path and then starts the loop on the thread pool without awaiting it, so
		/// this method returns at once.
		/// </summary>
		public void Start(string rootPath, CancellationToken cancellationToken)
		{
			_RootPath = rootPath;
			Task.Run(
				async () =>
				{
					await SynchronizeWithOtherRolesAsync(cancellationToken);
				});
		}
	}
}
