namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Provides the headers of a mail.
	/// </summary>
	public interface IMailHeaderProvider
	{
		/// <summary>
		/// Parse and return the headers of the mail.
		/// </summary>
		/// <returns>A parsed <see cref="SmtpHeaderCollection"/>.</returns>
		SmtpHeaderCollection GetSmtpHeaders();
	}
}
