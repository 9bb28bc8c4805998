namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// A collection of name-value pairs that attaches state data to an object.
	/// </summary>
	public interface IStateBag
	{
	}
}
