namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A dispatcher that puts mails into the queue for delivery.
	/// </summary>
	public sealed class QueuedSmtpDispatcherConfigurationElement : SecurableSmtpDispatcherConfigurationElement
	{
	}
}
