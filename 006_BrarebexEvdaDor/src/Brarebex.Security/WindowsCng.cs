using System;
using System.Security.Cryptography;

namespace Brarebex.Security
{
	/// <summary>
	/// Makes the algorithms of Windows' Cryptography Next Generation (CNG) the ones created by their names.
	/// </summary>
	public static class WindowsCng
	{
		/// <summary>
		/// Registers the CNG implementations of the elliptic curve algorithms under their names, so that
		/// <see cref="CryptoConfig.CreateFromName(string)"/> hands them out. Mono's System.Core has no
		/// ECDiffieHellmanCng: there ECDH keeps the runtime's own implementation.
		/// </summary>
		public static void EnableDefaultProviders()
		{
			CryptoConfig.AddAlgorithm(typeof(ECDsaCng), "ECDsa", "ECDsaCng", "System.Security.Cryptography.ECDsa");
			try
			{
				EnableEcdhCng();
			}
			catch (TypeLoadException)
			{
			}
		}

		private static void EnableEcdhCng()
		{
			CryptoConfig.AddAlgorithm(typeof(ECDiffieHellmanCng), "ECDH", "ECDiffieHellman", "ECDiffieHellmanCng", "System.Security.Cryptography.ECDiffieHellman");
		}
	}
}
