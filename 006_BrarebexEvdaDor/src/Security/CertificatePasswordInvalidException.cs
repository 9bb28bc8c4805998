using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// A stored certificate cannot be decrypted with the current service key.
	/// </summary>
	[Serializable]
	public class CertificatePasswordInvalidException : Exception
	{
		public CertificatePasswordInvalidException()
			: base("The password protecting the certificate is not correct.")
		{
		}
	}
}
