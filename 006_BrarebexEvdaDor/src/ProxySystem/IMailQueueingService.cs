namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The delivery queues of a gateway role: one per destination domain.
	/// </summary>
	public interface IMailQueueingService
	{
	}
}
