namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The service that hands mails over for delivery, for example when a mail on hold is retried.
	/// </summary>
	public interface IMessageDeliveryService
	{
	}
}
