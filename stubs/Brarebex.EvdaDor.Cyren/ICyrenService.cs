// Plain stand-in for the scanning engine: the classifications its callers ask for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Cyren
{
	/// <summary>
	/// Classifies files and URLs.
	/// </summary>
	public interface ICyrenService
	{
		/// <summary>
		/// Classifies the file at the given path.
		/// </summary>
		Task<FileClassificationResult> ClassifyFileAsync(string path, CancellationToken cancellationToken);

		/// <summary>
		/// Classifies the content of a file; the name is used for diagnostics only.
		/// </summary>
		Task<FileClassificationResult> ClassifyFileAsync(Stream content, string fileName, CancellationToken cancellationToken);

		/// <summary>
		/// Gets the categories of the web site of the URL; none if it is not known.
		/// </summary>
		Task<IEnumerable<UrlClassificationCategory>> ClassifyUrlAsync(Uri url, CancellationToken cancellationToken);
	}
}
