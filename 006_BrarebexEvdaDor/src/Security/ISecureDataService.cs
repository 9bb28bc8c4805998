// Smallest version written by helper "cert" (members the certificate stores call); the type belongs to "secure".
using System;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Protects data with the service encryption key.
	/// </summary>
	public interface ISecureDataService
	{
		/// <summary>
		/// Raised when the service encryption key has changed.
		/// </summary>
		event EventHandler<ServiceEncryptionKeyChangedEventArgs> ServiceEncryptionKeyChanged;

		/// <summary>
		/// Returns the certificate with its private key, encrypted with the service key.
		/// </summary>
		byte[] Protect(X509Certificate2 certificate);

		/// <summary>
		/// Reads a certificate that <see cref="Protect(X509Certificate2)"/> encrypted.
		/// </summary>
		X509Certificate2 UnprotectCertificate(byte[] buffer, X509KeyStorageFlags keyStorageFlags);
	}
}
