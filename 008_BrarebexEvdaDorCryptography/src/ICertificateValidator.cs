/*
 * Declares the certificate validation contract: building X.509 chains for a certificate against a
 * store location, optionally with extra certificates, revocation checking, certificate download
 * settings and a revocation timeout. TryValidateCertificate hands back the chain status flags,
 * whereas ValidateCertificate returns nothing. GetValidationChain gives the built chain and
 * GetChainCertificates only its certificates. Both of these take a useCache flag, and
 * ClearChainCache is the interface's member for clearing the chain cache.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.Cryptography
{
	public interface ICertificateValidator
	{
		X509ChainEngine ChainEngine { get; }

		void ClearChainCache();

		/// <summary>
		/// The flagsToCheck default ~NoError sets every bit because NoError is zero, so by default
		/// every status flag is selected. Revocation defaults to an online check over the entire
		/// chain, and both intranet and internet downloads are allowed.
		/// </summary>
		X509ChainStatusFlags TryValidateCertificate(
			X509Certificate2 certificate,
			CertificateStoreLocation storeLocation,
			Trace trace = null,
			X509KeyUsageFlags requiredKeyUsages = X509KeyUsageFlags.None,
			X509ChainStatusFlags flagsToCheck = ~X509ChainStatusFlags.NoError,
			X509RevocationMode revocationCheck = X509RevocationMode.Online,
			X509RevocationFlag revocationFlags = X509RevocationFlag.EntireChain,
			IEnumerable<X509Certificate2> additionalCertificates = null,
			CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.Intranet | CertificateDownloadSettings.Internet,
			TimeSpan? revocationCheckTimeout = null);

		/// <summary>
		/// Unlike TryValidateCertificate, revocationFlags defaults to ExcludeRoot here, and
		/// revocationCheck has no default, so every caller must choose a mode.
		/// </summary>
		X509CertificateChain GetValidationChain(
			[NotNull] X509Certificate2 certificate,
			CertificateStoreLocation storeLocation,
			X509RevocationMode revocationCheck,
			IEnumerable<X509Certificate2> additionalCertificates = null,
			bool useCache = true,
			X509RevocationFlag revocationFlags = X509RevocationFlag.ExcludeRoot,
			CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.Intranet | CertificateDownloadSettings.Internet,
			TimeSpan? revocationCheckTimeout = null);

		/// <summary>
		/// Takes no revocation mode, but has the same cache, revocation-flag, download and timeout
		/// defaults as GetValidationChain.
		/// </summary>
		IEnumerable<X509Certificate2> GetChainCertificates(
			[NotNull] X509Certificate2 certificate,
			CertificateStoreLocation storeLocation,
			IEnumerable<X509Certificate2> additionalCertificates = null,
			bool useCache = true,
			X509RevocationFlag revocationFlags = X509RevocationFlag.ExcludeRoot,
			CertificateDownloadSettings certificateDownloadSettings = CertificateDownloadSettings.Intranet | CertificateDownloadSettings.Internet,
			TimeSpan? revocationCheckTimeout = null);

		/// <summary>
		/// Void counterpart of TryValidateCertificate with fewer options: no revocation flags,
		/// download settings or timeout parameter.
		/// </summary>
		void ValidateCertificate(
			[NotNull] X509Certificate2 certificate,
			CertificateStoreLocation storeLocation,
			Trace trace = null,
			X509KeyUsageFlags requiredKeyUsages = X509KeyUsageFlags.None,
			X509ChainStatusFlags statusFlagsToCheck = ~X509ChainStatusFlags.NoError,
			X509RevocationMode revocationCheck = X509RevocationMode.Online,
			IEnumerable<X509Certificate2> additionalCertificates = null);
	}
}
