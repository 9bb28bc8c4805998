using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Selects X.509 certificates. Every criterion set must match; criteria left empty are skipped.
	/// </summary>
	[Serializable]
	public class X509CertificateFilter : CertificateFilter
	{
		private CertificateFlags _Flags;

		public X509CertificateFilter(CertificateStoreIds storeIds, CertificateStoreLocations storeLocations)
			: base(storeIds, storeLocations)
		{
		}

		/// <summary>
		/// Gets or sets a pattern (with wildcards) the subject and the alternative names must match.
		/// </summary>
		public string SubjectDistinguishedName { get; set; }

		/// <summary>
		/// Gets or sets the key usages of which the certificate must have at least one.
		/// </summary>
		public X509KeyUsageFlags RequiredKeyUsages { get; set; }

		public bool IsPrivateKeyRequired { get; set; }

		/// <summary>
		/// Gets the purposes (enhanced key usages) the certificate must all have.
		/// </summary>
		public IList<Oid> RequiredCertificatesPurposes { get; } = new List<Oid>();

		/// <summary>
		/// Gets or sets the subject key identifier in hex.
		/// </summary>
		public string SubjectKeyIdentifier { get; set; }

		public string SerialNumber { get; set; }

		public Asn1X500DistinguishedName IssuerName { get; set; }

		/// <summary>
		/// Gets or sets a further condition.
		/// </summary>
		[field: NonSerialized]
		public Func<IX509CertificateInfo, bool> CustomFilter { get; set; }

		/// <summary>
		/// Gets or sets further conditions; <see cref="CertificateFlags.Valid"/> restricts the
		/// <see cref="CertificateFilter.Validity"/> to valid certificates.
		/// </summary>
		public CertificateFlags Flags
		{
			get => _Flags;
			set
			{
				_Flags = value;
				if ((value & CertificateFlags.Valid) != 0)
				{
					Validity = KeyValidity.Valid;
				}
			}
		}
	}
}
