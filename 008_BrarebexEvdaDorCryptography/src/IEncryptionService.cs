using System.IO;

using Brarebex.Security.Cryptography.Keys;
using Brarebex.EvdaDor.IntranetServices.CertificateManagement;
using EncryptionAlgorithm = Brarebex.Security.Cryptography.Keys.EncryptionAlgorithm;

namespace Brarebex.EvdaDor.Cryptography
{
	public interface IEncryptionService
	{
		(EncryptionAlgorithm, bool) EncryptMessage(Stream input, Stream output, int length, EncryptionAlgorithm algorithm, EncryptionSettings settings);

		DecryptionMetadata DecryptMessage(DecryptionRequest request);

		SMimeType GetSMimeType(Stream stream);
	}
}
