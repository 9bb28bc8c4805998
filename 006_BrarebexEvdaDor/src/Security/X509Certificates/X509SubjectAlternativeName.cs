using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using JetBrains.Annotations;

using Org.BouncyCastle.Asn1;
using GeneralName = Org.BouncyCastle.Asn1.X509.GeneralName;
using GeneralNames = Org.BouncyCastle.Asn1.X509.GeneralNames;
using X509Name = Org.BouncyCastle.Asn1.X509.X509Name;

namespace Brarebex.EvdaDor.Security.X509Certificates
{
	/// <summary>
	/// The subject alternative name extension (2.5.29.17) of a certificate, read with BouncyCastle.
	/// </summary>
	public sealed class X509SubjectAlternativeName
	{
		/// <summary>
		/// The OID of the extension.
		/// </summary>
		public const string Oid = "2.5.29.17";

		/// <summary>
		/// Reads the DER encoding of the extension's value.
		/// </summary>
		/// <exception cref="ArgumentException">The value is no GeneralNames sequence.</exception>
		public X509SubjectAlternativeName([NotNull] byte[] rawData)
		{
			if (rawData == null)
			{
				throw new ArgumentNullException(nameof(rawData));
			}

			Names = GeneralNames.GetInstance(Asn1Object.FromByteArray(rawData)).GetNames()
				.Select(name => (ISubjectAlternativeName)new Name(name.TagNo, GetValue(name)))
				.ToList();
		}

		/// <summary>
		/// Gets the names in the order of the extension.
		/// </summary>
		public IReadOnlyList<ISubjectAlternativeName> Names { get; }

		private static string GetValue(GeneralName name)
		{
			switch (name.TagNo)
			{
				case GeneralName.Rfc822Name:
				case GeneralName.DnsName:
				case GeneralName.UniformResourceIdentifier:
					return DerIA5String.GetInstance(name.Name).GetString();
				case GeneralName.IPAddress:
					return new IPAddress(Asn1OctetString.GetInstance(name.Name).GetOctets()).ToString();
				case GeneralName.DirectoryName:
					return X509Name.GetInstance(name.Name).ToString();
				default:
					return name.Name.ToString();
			}
		}

		private sealed class Name : ISubjectAlternativeName
		{
			public Name(int type, string value)
			{
				Type = type;
				Value = value;
			}

			public int Type { get; }

			public string Value { get; }
		}
	}
}
