namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The context of one SMTP connection, handed to the validation steps and services that work on
	/// the mails received over it.
	/// </summary>
	public class ConnectionContext
	{
	}
}
