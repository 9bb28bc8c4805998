// Stand-in for SharpBits.Base (BITS COM wrapper): the error of a job.
namespace SharpBits.Base
{
	/// <summary>
	/// The error of a failed job; HTTP status errors carry BITS' code 0x801900nn (nn = status code).
	/// </summary>
	public class BitsError
	{
		internal BitsError(BitsFile file, int errorCode, string description, ErrorContext errorContext, string contextDescription)
		{
			File = file;
			ErrorCode = errorCode;
			Description = description;
			ErrorContext = errorContext;
			ContextDescription = contextDescription;
		}

		public BitsFile File { get; }

		public int ErrorCode { get; }

		public string Description { get; }

		public ErrorContext ErrorContext { get; }

		public string ContextDescription { get; }
	}
}
