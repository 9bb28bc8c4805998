using System.ComponentModel;

namespace Brarebex.EvdaDor.Cryptography
{
	/// <summary>
	/// NotYetIdentified and None cannot be turned into text by the converter.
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

		AuthEnvelopedData
	}
}
