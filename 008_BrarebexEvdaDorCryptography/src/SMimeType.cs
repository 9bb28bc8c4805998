using System.ComponentModel;

namespace Brarebex.EvdaDor.Cryptography
{
	/// <summary>
	/// NotYetIdentified, None, SignedAndEnveloped and MultipartEncrypted cannot be turned into text by
	/// the converter; the last two describe the MIME structure rather than an smime-type parameter.
	/// </summary>
	[TypeConverter(typeof(SMimeTypeConverter))]
	public enum SMimeType
	{
		None,

		EnvelopedData,

		SignedData,

		CertsOnly,

		CompressedData,

		NotYetIdentified,

		AuthEnvelopedData,

		SignedAndEnveloped,

		MultipartEncrypted
	}
}
