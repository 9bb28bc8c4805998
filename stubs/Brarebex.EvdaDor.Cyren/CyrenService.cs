// Plain stand-in for the scanning engine and its URL classification cloud service: a file is
// Blacklisted if it starts with the EICAR test string and Unknown otherwise; a URL gets the
// categories its host (or a parent domain) has in UrlCategories.tsv beside this assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using InfiniTec.Diagnostics;

namespace Brarebex.EvdaDor.Cyren
{
	/// <summary>
	/// Classifies files and URLs. <see cref="Initialize"/> is called once per process before the
	/// first classification.
	/// </summary>
	public sealed class CyrenService : ICyrenService
	{
		private const string UrlCategoriesFileName = "UrlCategories.tsv";

		/// <summary>
		/// The anti-virus test file of EICAR; scanners treat content starting with it as malware.
		/// </summary>
		private static readonly byte[] EicarTestString = Encoding.ASCII.GetBytes(@"X5O!P%@AP[4\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*");

		private static readonly Trace Trace = new Trace("Brarebex.EvdaDor.Cyren.CyrenService");

		private static Dictionary<string, UrlClassificationCategory[]> _UrlCategories;

		/// <summary>
		/// Registers the trace of the service and loads the URL categories. The stand-in has no
		/// settings in the configuration.
		/// </summary>
		public static void Initialize(IDiagnosticsService diagnosticsService, IConfigurationManager configurationManager)
		{
			if (diagnosticsService == null)
				throw new ArgumentNullException(nameof(diagnosticsService));

			diagnosticsService.RegisterTraceCategory("Cyren service", Trace);

			// CodeBase is the bin folder even when the assembly runs from a shadow copy.
			string folder = Path.GetDirectoryName(new Uri(typeof(CyrenService).Assembly.CodeBase).LocalPath);
			_UrlCategories = File.ReadLines(Path.Combine(folder, UrlCategoriesFileName))
				.Where(line => line.Length > 0 && !line.StartsWith("#", StringComparison.Ordinal))
				.Select(line => line.Split('\t'))
				.GroupBy(fields => fields[0].Trim(), fields => (UrlClassificationCategory)Enum.Parse(typeof(UrlClassificationCategory), fields[1].Trim()), StringComparer.OrdinalIgnoreCase)
				.ToDictionary(group => group.Key, group => group.ToArray(), StringComparer.OrdinalIgnoreCase);

			Trace.Verbose("Loaded the categories of {0} hosts.", _UrlCategories.Count);
		}

		public Task<FileClassificationResult> ClassifyFileAsync(string path, CancellationToken cancellationToken)
		{
			using (FileStream content = File.OpenRead(path))
			{
				return ClassifyFileAsync(content, Path.GetFileName(path), cancellationToken);
			}
		}

		public Task<FileClassificationResult> ClassifyFileAsync(Stream content, string fileName, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			byte[] start = new byte[EicarTestString.Length];
			int length = 0;
			int read;
			while (length < start.Length && (read = content.Read(start, length, start.Length - length)) > 0)
			{
				length += read;
			}

			FileClassificationCategory category = length == start.Length && start.SequenceEqual(EicarTestString)
				? FileClassificationCategory.Blacklisted
				: FileClassificationCategory.Unknown;

			Trace.Verbose("File {0} classified as {1}.", fileName, category);
			return Task.FromResult(new FileClassificationResult(category));
		}

		public Task<IEnumerable<UrlClassificationCategory>> ClassifyUrlAsync(Uri url, CancellationToken cancellationToken)
		{
			if (_UrlCategories == null)
				throw new NotInitializedException("CyrenService.Initialize has not been called.");

			cancellationToken.ThrowIfCancellationRequested();

			// The host itself, then each parent domain: a.b.example gives a.b.example, b.example, example.
			string host = url.Host;
			while (true)
			{
				if (_UrlCategories.TryGetValue(host, out UrlClassificationCategory[] categories))
				{
					Trace.Verbose("URL {0} classified as {1}.", url, string.Join(", ", categories));
					return Task.FromResult<IEnumerable<UrlClassificationCategory>>(categories);
				}

				int dot = host.IndexOf('.');
				if (dot < 0)
				{
					return Task.FromResult(Enumerable.Empty<UrlClassificationCategory>());
				}

				host = host.Substring(dot + 1);
			}
		}
	}
}
