namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// Which mails of one direction an archive profile archives.
	/// </summary>
	public enum ArchiveEmails
	{
		/// <summary>
		/// No mails are archived.
		/// </summary>
		None,

		/// <summary>
		/// Every mail is archived.
		/// </summary>
		All,

		/// <summary>
		/// Only mails that were signed or encrypted are archived.
		/// </summary>
		SecuredOnly
	}
}
