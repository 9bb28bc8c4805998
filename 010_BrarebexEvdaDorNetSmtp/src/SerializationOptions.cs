using System;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines options for serializing a mail.
	/// </summary>
	[Flags]
	public enum SerializationOptions
	{
		/// <summary>
		/// No options.
		/// </summary>
		None = 0,

		/// <summary>
		/// The default options.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Serialize the mail for the validation of a signature.
		/// </summary>
		SerializeForSignatureValidation = 0x4
	}
}
