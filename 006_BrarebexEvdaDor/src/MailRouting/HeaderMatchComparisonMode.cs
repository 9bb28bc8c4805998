namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// How the header matches of a send connector are combined.
	/// </summary>
	public enum HeaderMatchComparisonMode
	{
		/// <summary>
		/// The connector is chosen when every header match applies to the mail.
		/// </summary>
		All,

		/// <summary>
		/// The connector is chosen when at least one header match applies to the mail.
		/// </summary>
		Any
	}
}
