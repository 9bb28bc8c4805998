// Stand-in for SharpBits.Base (BITS COM wrapper): job types, priorities, states and error contexts.
namespace SharpBits.Base
{
	public enum JobType
	{
		Download,
		Upload,
		UploadReply,
	}

	public enum JobPriority
	{
		Foreground,
		High,
		Normal,
		Low,
	}

	public enum JobState
	{
		Queued,
		Connecting,
		Transferring,
		Suspended,
		Error,
		TransientError,
		Transferred,
		Acknowledged,
		Cancelled,
	}

	public enum ErrorContext
	{
		None,
		Unknown,
		GeneralQueueManager,
		QueueManagerNotification,
		LocalFile,
		RemoteFile,
		GeneralTransport,
		RemoteApplication,
	}
}
