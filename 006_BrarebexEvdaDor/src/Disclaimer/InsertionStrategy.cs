namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Where the disclaimer is inserted into the mail.
	/// </summary>
	public enum InsertionStrategy
	{
		Top,
		Bottom,
		BeforePreviousAnswers
	}
}
