namespace Brarebex.EvdaDor.Infrastructure.IO
{
	/// <summary>
	/// The folder a relative path of <see cref="IFileSystemService.MapPath"/> starts from.
	/// </summary>
	public enum RelativePathRoot
	{
		/// <summary>
		/// The installation folder of the product.
		/// </summary>
		ProgramFiles
	}
}
