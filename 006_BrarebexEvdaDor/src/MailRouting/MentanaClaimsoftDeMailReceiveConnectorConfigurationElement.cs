namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A receive connector that fetches De-Mails through the Mentana Claimsoft web services
	/// (<see cref="MentanaClaimsoftConfigurationElement"/>).
	/// </summary>
	public sealed class MentanaClaimsoftDeMailReceiveConnectorConfigurationElement : DeMailReceiveConnectorConfigurationElement
	{
	}
}
