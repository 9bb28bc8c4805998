// Stand-in for SharpBits.Base (BITS COM wrapper): the manager of the jobs of this process.
using System;
using System.Collections.Generic;

namespace SharpBits.Base
{
	/// <summary>
	/// The jobs, keyed by their id. BITS keeps jobs across managers, so all managers of the process share one list.
	/// </summary>
	public class BitsJobs : Dictionary<Guid, BitsJob>
	{
	}

	/// <summary>
	/// Creates and lists the transfer jobs.
	/// </summary>
	public class BitsManager : IDisposable
	{
		private static readonly List<BitsJob> _Jobs = new List<BitsJob>();

		public event EventHandler<BitsInterfaceNotificationEventArgs> OnInterfaceError;

		public BitsJob CreateJob(string displayName, JobType jobType)
		{
			if (jobType != JobType.Download)
			{
				throw new NotSupportedException("Only download jobs are supported.");
			}

			var job = new BitsJob(this, displayName);
			lock (_Jobs)
			{
				_Jobs.Add(job);
			}

			return job;
		}

		/// <summary>
		/// Lists the jobs that are neither completed nor cancelled.
		/// </summary>
		public BitsJobs EnumJobs()
		{
			var jobs = new BitsJobs();
			lock (_Jobs)
			{
				foreach (BitsJob job in _Jobs)
				{
					jobs.Add(job.JobId, job);
				}
			}

			return jobs;
		}

		internal static void Remove(BitsJob job)
		{
			lock (_Jobs)
			{
				_Jobs.Remove(job);
			}
		}

		internal void RaiseInterfaceError(BitsJob job, Exception exception)
		{
			OnInterfaceError?.Invoke(this, new BitsInterfaceNotificationEventArgs(job, exception.Message));
		}

		public void Dispose()
		{
		}
	}
}
