// Replacement for ARSoft.Tools.Net.DomainName: a parsed, case-insensitive domain name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ARSoft.Tools.Net
{
	/// <summary>
	/// A domain name split into its labels; compared without regard to case.
	/// </summary>
	public class DomainName : IEquatable<DomainName>
	{
		private readonly string[] _Labels;

		private DomainName(string[] labels)
		{
			_Labels = labels;
		}

		/// <summary>
		/// The root name, which has no labels.
		/// </summary>
		public static DomainName Root { get; } = new DomainName(new string[0]);

		/// <summary>
		/// Gets the labels, the leftmost first.
		/// </summary>
		public string[] Labels => _Labels.ToArray();

		/// <summary>
		/// Gets the number of labels.
		/// </summary>
		public int LabelCount => _Labels.Length;

		/// <summary>
		/// Parses a name; throws <see cref="ArgumentException"/> when it is no valid domain name.
		/// </summary>
		public static DomainName Parse(string s)
		{
			if (!TryParse(s, out var name))
				throw new ArgumentException("The domain name " + s + " is not valid.", nameof(s));
			return name;
		}

		/// <summary>
		/// Parses a name: labels of 1 to 63 characters, 255 characters in all, an optional trailing dot.
		/// </summary>
		public static bool TryParse(string s, out DomainName name)
		{
			name = null;
			if (s == null)
				return false;
			if (s.EndsWith(".", StringComparison.Ordinal))
				s = s.Substring(0, s.Length - 1);
			if (s.Length == 0)
			{
				name = Root;
				return true;
			}
			if (s.Length > 255)
				return false;
			var labels = s.Split('.');
			if (labels.Any(l => l.Length == 0 || l.Length > 63 || l.Any(char.IsWhiteSpace)))
				return false;
			name = new DomainName(labels);
			return true;
		}

		/// <summary>
		/// Tells whether this name is <paramref name="domain"/> or a name below it.
		/// </summary>
		public bool IsEqualOrSubDomainOf(DomainName domain)
		{
			if (domain == null || domain.LabelCount > LabelCount)
				return false;
			var offset = LabelCount - domain.LabelCount;
			for (var i = 0; i < domain.LabelCount; i++)
			{
				if (!string.Equals(_Labels[offset + i], domain._Labels[i], StringComparison.OrdinalIgnoreCase))
					return false;
			}
			return true;
		}

		/// <inheritdoc />
		public bool Equals(DomainName other) => other != null && LabelCount == other.LabelCount && IsEqualOrSubDomainOf(other);

		/// <inheritdoc />
		public override bool Equals(object obj) => Equals(obj as DomainName);

		/// <inheritdoc />
		public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(ToString());

		/// <summary>
		/// The name with its trailing dot, e.g. "example.com.".
		/// </summary>
		public override string ToString() => string.Join(".", _Labels) + ".";
	}
}
