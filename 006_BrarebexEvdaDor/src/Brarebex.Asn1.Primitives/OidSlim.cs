using System;
using System.Security.Cryptography;

using JetBrains.Annotations;

namespace Brarebex.Asn1.Primitives
{
	/// <summary>
	/// An object identifier held only as its dotted value, without the friendly name lookup of
	/// <see cref="Oid"/>; two instances are equal when their values are.
	/// </summary>
	[Serializable]
	public sealed class OidSlim : IEquatable<OidSlim>
	{
		public OidSlim([NotNull] string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentNullException(nameof(value));
			}

			Value = value;
		}

		/// <summary>
		/// Gets the dotted value, e.g. "2.16.840.1.101.3.4.2.1".
		/// </summary>
		[NotNull]
		public string Value { get; }

		/// <summary>
		/// Converts an <see cref="Oid"/>; null gives null.
		/// </summary>
		public static explicit operator OidSlim(Oid oid)
		{
			return oid?.Value == null ? null : new OidSlim(oid.Value);
		}

		public static explicit operator Oid(OidSlim oid)
		{
			return oid == null ? null : new Oid(oid.Value);
		}

		public bool Equals(OidSlim other) => !(other is null) && Value == other.Value;

		public override bool Equals(object obj) => Equals(obj as OidSlim);

		public override int GetHashCode() => Value.GetHashCode();

		public override string ToString() => Value;
	}
}
