using System;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Dmarc;
using Brarebex.EvdaDor.Security.Cryptography;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Provides a <see cref="DkimSignatureProvider" /> that signs DKIM headers using the
	/// ed25519-sha256 hash algorithm.
	/// </summary>
	public class DkimEdDsaSignatureProvider : DkimSignatureProvider
	{
		/// <summary>
		/// Ed25519 signing uses only the private key here; hashing of the header data is left to
		/// the caller.
		/// </summary>
		private readonly Ed25519 _PrivateKey;

		/// <summary>
		/// Initializes the <see cref="DkimEdDsaSignatureProvider" /> with the specified parameters.
		/// </summary>
		/// <param name="privateKey">The private key used to sign DKIM headers.</param>
		/// <param name="selector">The selector to include in signed DKIM headers.</param>
		/// <param name="domain">The domain that signs the DKIM header.</param>
		public DkimEdDsaSignatureProvider([NotNull] Ed25519 privateKey, string selector, string domain) : base(selector, domain)
		{
			_PrivateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
		}

		/// <inheritdoc />
		public override DkimAlgorithm SignatureAlgorithm => DkimAlgorithm.Ed25519_Sha256;

		/// <inheritdoc />
		public override byte[] SignHeaderData(byte[] data)
		{
			return _PrivateKey.Sign(data);
		}
	}
}
