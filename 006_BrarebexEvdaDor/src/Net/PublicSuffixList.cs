using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net
{
	/// <summary>
	/// The rules of the Public Suffix List (https://publicsuffix.org/list/): normal rules, wildcard
	/// rules ("*.ck") and exception rules ("!www.ck").
	/// </summary>
	public class PublicSuffixList
	{
		private readonly HashSet<string> _Rules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> _WildcardRules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly HashSet<string> _ExceptionRules = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Reads the list in its published format: one rule a line, "//" comments, blank lines.
		/// </summary>
		[NotNull]
		public static async Task<PublicSuffixList> LoadAsync([NotNull] Stream stream, CancellationToken cancellationToken)
		{
			var list = new PublicSuffixList();
			using (var reader = new StreamReader(stream))
			{
				string line;
				while ((line = await reader.ReadLineAsync()) != null)
				{
					cancellationToken.ThrowIfCancellationRequested();
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
						continue;
					var rule = line.Split(' ', '\t')[0];
					if (rule.StartsWith("!", StringComparison.Ordinal))
						list._ExceptionRules.Add(rule.Substring(1));
					else if (rule.StartsWith("*.", StringComparison.Ordinal))
						list._WildcardRules.Add(rule.Substring(2));
					else
						list._Rules.Add(rule);
				}
			}
			return list;
		}

		/// <summary>
		/// Adds exception rules: each of these domains is an organizational domain of its own.
		/// </summary>
		public void AddExceptionDomains([NotNull] IEnumerable<string> exceptionDomains)
		{
			foreach (var domain in exceptionDomains)
				_ExceptionRules.Add(domain.TrimEnd('.'));
		}

		/// <summary>
		/// Gets the public suffix of the name plus one label, or <c>null</c> when the name is a public
		/// suffix itself or (unless <paramref name="allowInvalidTlds"/>) no rule matches.
		/// </summary>
		[CanBeNull]
		public string GetOrganizationalDomainOrNull([NotNull] string domain, bool allowInvalidTlds)
		{
			var labels = domain.TrimEnd('.').ToLowerInvariant().Split('.');
			if (labels.Any(l => l.Length == 0))
				return null;

			int? suffixLabelCount = null;
			// Every ending of the name, the longest first; the longest matching rule prevails, and
			// an exception rule beats any other.
			for (var i = 0; i < labels.Length; i++)
			{
				var ending = string.Join(".", labels.Skip(i));
				var count = labels.Length - i;
				if (_ExceptionRules.Contains(ending))
				{
					suffixLabelCount = count - 1;
					break;
				}

				// A wildcard rule needs a label left of the ending to stand for its "*".
				if (suffixLabelCount == null && i > 0 && _WildcardRules.Contains(ending))
					suffixLabelCount = count + 1;
				if (suffixLabelCount == null && _Rules.Contains(ending))
					suffixLabelCount = count;
			}

			if (suffixLabelCount == null)
			{
				if (!allowInvalidTlds)
					return null;
				// The implicit rule "*": the top level domain is the public suffix.
				suffixLabelCount = 1;
			}

			var organizationalLabelCount = suffixLabelCount.Value + 1;
			if (organizationalLabelCount > labels.Length)
				return null;

			return string.Join(".", labels.Skip(labels.Length - organizationalLabelCount));
		}
	}
}
