namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// Whether a mail comes in to the organisation or goes out of it.
	/// </summary>
	public enum MailDirection
	{
		Inbound,

		Outbound
	}
}
