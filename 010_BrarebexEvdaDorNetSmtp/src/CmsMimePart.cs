using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A mime part with CMS (PKCS #7) content, i.e. an S/MIME encrypted or signed message or a
	/// detached S/MIME signature ("application/pkcs7-mime", "application/pkcs7-signature" or a
	/// .p7m, .p7z or .p7c file). Its content is the DER encoded CMS structure.
	/// </summary>
	public class CmsMimePart : BinaryMimePart
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CmsMimePart"/> class with a copy of the given headers.
		/// </summary>
		/// <param name="headers">The headers of the part.</param>
		public CmsMimePart([NotNull] SmtpHeaderCollection headers) : base(headers)
		{
		}

		/// <summary>
		/// Initializes an empty instance, used for cloning.
		/// </summary>
		protected CmsMimePart()
		{
		}

		/// <inheritdoc />
		protected override MimePart CreateInstanceForCloning()
		{
			return new CmsMimePart();
		}
	}
}
