/*
 * Contract for signing messages or XML, validating signatures, and extracting signed content from
 * raw bytes. The XML overload returns the signature element.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
	public interface ISignatureService
	{
		void SignMessage([NotNull] CreateSignatureRequest request);

		XmlElement SignMessage([NotNull] CreateXmlSignatureRequest request);

		SignatureValidationResult ValidateSignature([NotNull] SignatureValidationRequest request);

		byte[] GetSignedContent([NotNull] byte[] data);
	}
}
