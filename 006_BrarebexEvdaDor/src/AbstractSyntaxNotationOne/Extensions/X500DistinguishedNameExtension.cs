using System;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.AbstractSyntaxNotationOne.Extensions
{
	/// <summary>
	/// Extension methods for <see cref="X500DistinguishedName"/>.
	/// </summary>
	public static class X500DistinguishedNameExtension
	{
		/// <summary>
		/// Returns the name in its DER form, which compares byte for byte.
		/// </summary>
		[NotNull]
		public static Asn1X500DistinguishedName ToAsn1X500DistinguishedName([NotNull] this X500DistinguishedName name)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			return Asn1X500DistinguishedName.FromX500DistinguishedName(name);
		}
	}
}
