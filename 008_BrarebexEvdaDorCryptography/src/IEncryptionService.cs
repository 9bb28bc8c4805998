/*
 * Contract for encrypting one stream into another, decrypting from a request, and classifying a
 * stream's S/MIME type.
 */
using System.IO;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Cryptography
{
	public interface IEncryptionService
	{
		(EncryptionAlgorithm, bool) EncryptMessage(Stream input, Stream output, int length, EncryptionAlgorithm algorithm, EncryptionSettings settings);

		DecryptionMetadata DecryptMessage(DecryptionRequest request);

		SMimeType GetSMimeType(Stream stream);
	}
}
