/*
 * Contract for encrypting a stream with a shared secret under a module configuration and file
 * name, giving back a SymmetricEncryptionResult.
 */
using JetBrains.Annotations;

using Brarebex.EvdaDor.Common.Configuration;

using System.IO;

namespace Brarebex.EvdaDor.Cryptography
{
	// ReSharper disable once InconsistentNaming

	public interface ISymmetricEncryptionModule
	{
		SymmetricEncryptionResult Encrypt(Stream input, Stream output, string sharedSecret, SymmetricEncryptionModuleConfiguration encryptionSettings, string fileName);
	}
}
