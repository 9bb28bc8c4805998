namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A send connector that sends De-Mails through the Mentana Claimsoft web services
	/// (<see cref="MentanaClaimsoftConfigurationElement"/>).
	/// </summary>
	public sealed class MentanaClaimsoftDeMailSendConnectorConfigurationElement : DeMailSendConnectorConfigurationElement
	{
	}
}
