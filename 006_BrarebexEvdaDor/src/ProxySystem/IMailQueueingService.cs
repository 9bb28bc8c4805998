using System.Collections.Generic;

using JetBrains.Annotations;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The delivery queues of a gateway role: one per destination domain. The management service
	/// reads and changes them through this interface.
	/// </summary>
	public interface IMailQueueingService
	{
		/// <summary>
		/// Returns the queues whose domain matches the filter, in the requested page.
		/// </summary>
		[NotNull]
		IList<QueueInfo> GetQueueInfos([NotNull] QueueInfoFilter filter);

		/// <summary>
		/// Enables or suspends the delivery of the queue of a domain.
		/// </summary>
		void SetQueueStatus([NotNull] QueueStatus status);

		/// <summary>
		/// Removes the named queues with their mails; the senders get a non-delivery report when
		/// the request asks for it. Returns one entry per queue that could not be removed.
		/// </summary>
		[NotNull]
		IList<ExceptionDescription> RemoveQueues([NotNull] RemoveQueuesRequest request);
	}
}
