namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Provides access to the <see cref="Mail"/> and <see cref="Envelope"/> used in a fork operation.
	/// </summary>
	public interface IMailFork
	{
		/// <summary>
		/// Gets the <see cref="Mail"/> object used in the current fork operation.
		/// </summary>
		Mail Mail { get; }
		/// <summary>
		/// Gets the <see cref="Envelope"/> object used in the current fork operation.
		/// </summary>
		Envelope Envelope { get; }
	}
}
