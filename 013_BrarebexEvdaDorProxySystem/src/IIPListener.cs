namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A listener that accepts incoming connections on an IP end point.
	/// </summary>
	public interface IIPListener
	{
	}
}
