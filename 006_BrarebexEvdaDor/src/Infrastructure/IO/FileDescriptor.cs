using System;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Infrastructure.IO
{
	/// <summary>
	/// Describes a file that belongs to a mail, such as an attachment stored apart from it.
	/// </summary>
	[Serializable]
	public sealed class FileDescriptor
	{
		/// <summary>
		/// Gets the id of the file.
		/// </summary>
		public Guid Id { get; }

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		[NotNull]
		public string FileName { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="FileDescriptor"/> class.
		/// </summary>
		/// <param name="id">The id of the file.</param>
		/// <param name="fileName">The name of the file.</param>
		public FileDescriptor(Guid id, [NotNull] string fileName)
		{
			Id = id;
			FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
		}
	}
}
