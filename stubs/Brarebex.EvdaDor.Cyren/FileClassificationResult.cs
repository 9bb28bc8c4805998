// Plain stand-in for the scanning engine: the result of a file classification.
namespace Brarebex.EvdaDor.Cyren
{
	/// <summary>
	/// The result of the classification of a file.
	/// </summary>
	public sealed class FileClassificationResult
	{
		public FileClassificationResult(FileClassificationCategory category)
		{
			Category = category;
		}

		public FileClassificationCategory Category { get; }
	}
}
