namespace Brarebex.EvdaDor.Disclaimer
{
	/// <summary>
	/// Where a term has to lie in the input for a contains condition to match.
	/// </summary>
	public enum MatchType
	{
		ExactMatch,
		StartsWith,
		EndsWith,
		Contains
	}
}
