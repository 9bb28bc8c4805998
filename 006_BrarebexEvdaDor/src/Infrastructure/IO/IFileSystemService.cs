using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Infrastructure.IO
{
	/// <summary>
	/// Maps the product's relative paths to folders of the machine.
	/// </summary>
	public interface IFileSystemService
	{
		/// <summary>
		/// Returns the full path of <paramref name="relativePath"/> below <paramref name="root"/>; an empty path gives the root
		/// itself.
		/// </summary>
		[NotNull]
		string MapPath([NotNull] string relativePath, RelativePathRoot root);

		/// <summary>
		/// Creates the folder if it does not exist yet.
		/// </summary>
		void EnsureDirectory([NotNull] string path);
	}
}
