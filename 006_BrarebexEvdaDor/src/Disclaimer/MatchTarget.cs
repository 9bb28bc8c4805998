namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// The part of a mail a contains condition checks.
	/// </summary>
	public enum MatchTarget
	{
		Subject,
		Sender,
		Recipient,
		Body
	}
}
