// Plain stand-in for the scanning engine: the verdicts of a file classification.
namespace Brarebex.EvdaDor.Cyren
{
	/// <summary>
	/// The verdict on a file.
	/// </summary>
	public enum FileClassificationCategory
	{
		/// <summary>
		/// The file is known to be clean.
		/// </summary>
		Whitelisted,

		/// <summary>
		/// Nothing is known about the file.
		/// </summary>
		Unknown,

		/// <summary>
		/// The file is malware.
		/// </summary>
		Blacklisted
	}
}
