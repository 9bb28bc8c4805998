using System;
using System.IO;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Infrastructure.IO
{
	/// <summary>
	/// Recognises the attachments that stand in a mail for a large file kept on the web portal: a
	/// small Internet shortcut whose URL leads to the portal's download route ("File/...").
	/// </summary>
	public static class WebPortalFile
	{
		private const int MaximumShortcutSize = 4096;

		public static bool IsLargeFile([CanBeNull] string fileName, int? size, [NotNull] Func<TextReader> openContent)
		{
			if (size > MaximumShortcutSize || !".url".Equals(Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			using (TextReader reader = openContent())
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.StartsWith("URL=", StringComparison.OrdinalIgnoreCase) &&
						Uri.TryCreate(line.Substring(4).Trim(), UriKind.Absolute, out Uri url) &&
						url.AbsolutePath.IndexOf("/File/", StringComparison.OrdinalIgnoreCase) >= 0)
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
