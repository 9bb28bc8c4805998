using System;
using System.Linq;
using System.Security.Cryptography;

using JetBrains.Annotations;

using Org.BouncyCastle.Asn1.X509;

namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// An AlgorithmIdentifier structure (RFC 5280, section 4.1.1.2): the object identifier of an
	/// algorithm and its DER encoded parameters, if any.
	/// </summary>
	[Serializable]
	public class Asn1AlgorithmIdentifier : IEquatable<Asn1AlgorithmIdentifier>
	{
		private readonly byte[] _Parameters;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="oid">The dotted object identifier of the algorithm, e.g. "1.2.840.113549.1.1.1".</param>
		/// <param name="parameters">The DER encoding of the parameters, or null when the algorithm has none.</param>
		public Asn1AlgorithmIdentifier([NotNull] string oid, [CanBeNull] byte[] parameters = null)
		{
			if (string.IsNullOrEmpty(oid))
			{
				throw new ArgumentNullException(nameof(oid));
			}

			Oid = oid;
			_Parameters = (byte[])parameters?.Clone();
		}

		/// <summary>
		/// Gets the dotted object identifier of the algorithm.
		/// </summary>
		[NotNull]
		public string Oid { get; }

		/// <summary>
		/// Gets the friendly name of the algorithm, or the identifier when it has none.
		/// </summary>
		public string FriendlyName => new Oid(Oid).FriendlyName ?? Oid;

		/// <summary>
		/// Reads a structure from its DER encoding.
		/// </summary>
		/// <exception cref="ArgumentException">The data is not a DER encoded AlgorithmIdentifier.</exception>
		/// <exception cref="InvalidOperationException">The data is DER of another type than SEQUENCE.</exception>
		[NotNull]
		public static Asn1AlgorithmIdentifier Decode([NotNull] byte[] encoded)
		{
			if (encoded == null)
			{
				throw new ArgumentNullException(nameof(encoded));
			}

			var identifier = AlgorithmIdentifier.GetInstance(encoded);
			return new Asn1AlgorithmIdentifier(identifier.Algorithm.Id, identifier.Parameters?.GetEncoded());
		}

		public bool Equals(Asn1AlgorithmIdentifier other)
		{
			if (other is null)
			{
				return false;
			}

			return Oid == other.Oid && (_Parameters ?? new byte[0]).SequenceEqual(other._Parameters ?? new byte[0]);
		}

		public override bool Equals(object obj) => Equals(obj as Asn1AlgorithmIdentifier);

		public override int GetHashCode() => Oid.GetHashCode();

		public override string ToString() => FriendlyName;
	}
}
