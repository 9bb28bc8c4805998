/*
 * Extension helpers for X509Certificate2: rebuilding it as an X509Certificate4 from its raw
 * certificate bytes, and testing whether it is self-issued.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Cryptography
{
	public static class X509Certificate2Extension
	{
		[NotNull]
		public static X509Certificate4 ToX509Certificate4([NotNull] this X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			return X509Certificate4.FromRawData(certificate.GetRawCertData());
		}

		public static bool IsRootCertificate([NotNull] this X509Certificate2 certificate)
		{
			// Compares the encoded issuer and subject names byte for byte, so any certificate
			// whose issuer equals its subject counts as a root. A null certificate throws
			// NullReferenceException here.
			return certificate.IssuerName.RawData.SequenceEqual(certificate.SubjectName.RawData);
		}
	}
}
