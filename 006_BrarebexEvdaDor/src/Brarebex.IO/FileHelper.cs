using System;
using System.IO;

using JetBrains.Annotations;

namespace Brarebex.IO
{
	/// <summary>
	/// Helpers for file names that come from outside, e.g. from an HTTP request.
	/// </summary>
	public static class FileHelper
	{
		/// <summary>
		/// Gives the bare file name of a name sent by a client: the quotes of a Content-Disposition
		/// value are removed and any folder part (with / or \) is dropped, so the name can't
		/// point outside the folder it is stored in.
		/// </summary>
		/// <exception cref="ArgumentException">No file name is left, or it holds characters not allowed in file names.</exception>
		public static string GetSafeFileName([NotNull] string fileName)
		{
			string name = fileName.Trim().Trim('"');
			name = name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1);

			if (name.Length == 0 || name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOf(':') >= 0)
			{
				throw new ArgumentException($"'{fileName}' is not a valid file name.", nameof(fileName));
			}

			return name;
		}
	}
}
