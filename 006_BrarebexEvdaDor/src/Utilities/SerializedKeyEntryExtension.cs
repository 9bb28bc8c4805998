using System;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Utilities
{
	/// <summary>
	/// Turns the certificate thumbprints of the configuration into the key entries of the web services.
	/// </summary>
	public static class SerializedKeyEntryExtension
	{
		/// <summary>
		/// Looks the certificate with the thumbprint up and returns its key entry: the DER encoded
		/// certificate when it was found, otherwise an entry marked as not found. A null or empty
		/// thumbprint gives an empty entry marked as not found without a lookup.
		/// </summary>
		/// <param name="thumbprint">The thumbprint of the certificate.</param>
		/// <param name="findCertificate">Finds the certificate of a thumbprint; null when there is none.</param>
		[NotNull]
		public static SerializedKeyEntry ConvertToCertificateEntry([CanBeNull] this string thumbprint, [NotNull] Func<string, X509Certificate2> findCertificate)
		{
			if (findCertificate == null)
			{
				throw new ArgumentNullException(nameof(findCertificate));
			}

			if (string.IsNullOrEmpty(thumbprint))
			{
				return new SerializedKeyEntry { LoadResult = CertificateLoadResult.NotFound };
			}

			X509Certificate2 certificate = findCertificate(thumbprint);
			if (certificate == null)
			{
				return new SerializedKeyEntry { Thumbprint = thumbprint, LoadResult = CertificateLoadResult.NotFound };
			}

			return new SerializedKeyEntry
			{
				Thumbprint = certificate.Thumbprint,
				Key = certificate.RawData,
				LoadResult = CertificateLoadResult.Loaded,
				KeyType = KeyType.X509
			};
		}
	}
}
