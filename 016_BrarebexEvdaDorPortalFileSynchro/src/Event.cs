namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
	/// <summary>
	/// The event ids the synchronisation service traces with.
	/// </summary>
	internal static class Event
	{
		public const int DatabaseSyncFailed = 6001;

		public const int DatabaseSyncFailedUnexpectedly = 6002;

		public const int DatabaseSyncWarnings = 6003;
	}
}
