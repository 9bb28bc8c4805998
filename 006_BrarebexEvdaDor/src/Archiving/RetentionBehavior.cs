namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// What happens to archived mails once the retention period of their profile has passed.
	/// </summary>
	public enum RetentionBehavior
	{
		/// <summary>
		/// Archived mails are kept; the retention period is not used.
		/// </summary>
		KeepForever,

		/// <summary>
		/// Archived mails older than the retention period are deleted from the archive.
		/// </summary>
		DeleteAfterRetentionPeriod
	}
}
