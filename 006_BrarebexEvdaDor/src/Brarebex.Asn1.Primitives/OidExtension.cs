using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.Asn1.Primitives
{
	/// <summary>
	/// Maps object identifiers to the algorithms they name.
	/// </summary>
	public static class OidExtension
	{
		/// <summary>
		/// Returns the hash algorithm an object identifier names; <see cref="MessageIntegrityCheckAlgorithm.Unknown"/>
		/// for null and for identifiers of other algorithms.
		/// </summary>
		public static MessageIntegrityCheckAlgorithm ToMessageIntegrityCheckAlgorithm(this OidSlim oid)
		{
			switch (oid?.Value)
			{
				case "1.2.840.113549.2.5":
					return MessageIntegrityCheckAlgorithm.Md5;
				case "1.3.14.3.2.26":
					return MessageIntegrityCheckAlgorithm.Sha1;
				case "2.16.840.1.101.3.4.2.1":
					return MessageIntegrityCheckAlgorithm.Sha256;
				case "2.16.840.1.101.3.4.2.2":
					return MessageIntegrityCheckAlgorithm.Sha384;
				case "2.16.840.1.101.3.4.2.3":
					return MessageIntegrityCheckAlgorithm.Sha512;
				case "1.3.36.3.2.1":
					return MessageIntegrityCheckAlgorithm.Ripemd160;
				default:
					return MessageIntegrityCheckAlgorithm.Unknown;
			}
		}
	}
}
