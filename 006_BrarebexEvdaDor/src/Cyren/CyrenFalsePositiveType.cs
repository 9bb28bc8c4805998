namespace Brarebex.EvdaDor.Cyren
{
	/// <summary>
	/// The kind of a false positive that is reported to the Cyren anti-spam engine. Its values are
	/// not known from the callers in this repository.
	/// </summary>
	public enum CyrenFalsePositiveType
	{
	}
}
