using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using JetBrains.Annotations;

using Brarebex.Asn1;

namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// An AlgorithmIdentifier structure (RFC 5280, section 4.1.1.2): the object identifier of an
	/// algorithm and its DER encoded parameters, if any.
	/// </summary>
	[Serializable]
	public class Asn1AlgorithmIdentifier : IEquatable<Asn1AlgorithmIdentifier>
	{
		private const byte ObjectIdentifierTag = 0x06;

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
		/// <exception cref="InvalidDataException">The data is not an AlgorithmIdentifier.</exception>
		[NotNull]
		public static Asn1AlgorithmIdentifier Decode([NotNull] byte[] encoded)
		{
			if (encoded == null)
			{
				throw new ArgumentNullException(nameof(encoded));
			}

			using (var reader = new BinaryReader(new MemoryStream(encoded, false)))
			using (var contents = DerReader.ReadSequence(reader))
			{
				byte[] oidContents = DerReader.ReadElement(contents, ObjectIdentifierTag);
				int parametersLength = (int)(contents.BaseStream.Length - contents.BaseStream.Position);
				byte[] parameters = parametersLength == 0 ? null : contents.ReadBytes(parametersLength);
				return new Asn1AlgorithmIdentifier(DecodeOid(oidContents), parameters);
			}
		}

		private static string DecodeOid(byte[] contents)
		{
			if (contents.Length == 0)
			{
				throw new InvalidDataException("The object identifier is empty.");
			}

			var builder = new System.Text.StringBuilder();
			builder.Append(contents[0] / 40 > 2 ? 2 : contents[0] / 40);
			builder.Append('.');
			builder.Append(contents[0] / 40 > 2 ? contents[0] - 80 : contents[0] % 40);

			ulong value = 0;
			for (int i = 1; i < contents.Length; i++)
			{
				value = (value << 7) | (uint)(contents[i] & 0x7F);
				if ((contents[i] & 0x80) == 0)
				{
					builder.Append('.');
					builder.Append(value);
					value = 0;
				}
			}

			return builder.ToString();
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
