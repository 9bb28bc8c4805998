using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Thrown when a password or passphrase does not unlock a certificate's or key's private key.
	/// </summary>
	[Serializable]
	public class CertificatePasswordInvalidException : Exception
	{
		public CertificatePasswordInvalidException()
		{
		}

		public CertificatePasswordInvalidException(string message) : base(message)
		{
		}
	}
}
