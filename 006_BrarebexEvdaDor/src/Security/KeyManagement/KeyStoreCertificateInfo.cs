using System;

using Brarebex.EvdaDor.Security.Cryptography;

namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// Names a key of a key store by thumbprint (X.509) or footprint (PGP).
	/// </summary>
	[Serializable]
	public sealed class KeyStoreCertificateInfo
	{
		public KeyStoreCertificateInfo(string thumbprint, KeyType keyType)
		{
			Thumbprint = thumbprint;
			KeyType = keyType;
		}

		public string Thumbprint { get; }

		public KeyType KeyType { get; }
	}
}
