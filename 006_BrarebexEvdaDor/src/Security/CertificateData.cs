using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A certificate or key found in a store. Entries with the same thumbprint are equal, whichever store they come from;
	/// they sort by thumbprint.
	/// </summary>
	public abstract class CertificateData : IEquatable<CertificateData>, IComparable<CertificateData>, IComparable
	{
		protected CertificateData(CertificateStoreLocation storeLocation, CertificateStoreId storeId)
		{
			StoreLocation = storeLocation;
			StoreId = storeId;
		}

		public CertificateStoreLocation StoreLocation { get; }

		public CertificateStoreId StoreId { get; }

		/// <summary>
		/// Gets the thumbprint of the certificate or the footprint of the key.
		/// </summary>
		public abstract string Thumbprint { get; }

		public bool Equals(CertificateData other)
		{
			return other != null && GetType() == other.GetType() && string.Equals(Thumbprint, other.Thumbprint, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj) => Equals(obj as CertificateData);

		public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Thumbprint ?? string.Empty);

		public int CompareTo(CertificateData other)
		{
			return other == null ? 1 : StringComparer.OrdinalIgnoreCase.Compare(Thumbprint, other.Thumbprint);
		}

		int IComparable.CompareTo(object obj) => CompareTo(obj as CertificateData);
	}
}
