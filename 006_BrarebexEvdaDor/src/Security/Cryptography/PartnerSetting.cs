using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The settings of a partner address; "*" as local part is the domain row, "*"/"*" the global row.
	/// A null value is taken from the less specific row.
	/// </summary>
	[Table("Setting", Schema = "Partner")]
	public class PartnerSetting
	{
		[Key]
		[Column(Order = 0)]
		[StringLength(255)]
		public virtual string Domain { get; set; }

		[Key]
		[Column(Order = 1)]
		[StringLength(64)]
		public virtual string LocalPart { get; set; }

		public virtual MessageIntegrityCheckAlgorithm? SignatureAlgorithm { get; set; }

		public virtual EncryptionAlgorithm? EncryptionAlgorithm { get; set; }

		public virtual CryptographicTechnologyPreference? PreferredTechnology { get; set; }

		/// <summary>
		/// The password for symmetric (PDF) encryption, protected with the secure data service.
		/// </summary>
		public virtual byte[] SymmetricEncryptionPassword { get; set; }

		public virtual string InboundContentFilterSet { get; set; }

		public virtual string OutboundContentFilterSet { get; set; }

		public virtual bool? AreAlgorithmsPinned { get; set; }

		public virtual RsaEncryptionPadding? EncryptionPaddingAlgorithm { get; set; }

		public virtual RsaSignaturePadding? SignaturePaddingAlgorithm { get; set; }

		public virtual UrlProtectionType? UrlProtectionUntrustedMails { get; set; }

		public virtual UrlProtectionType? UrlProtectionTrustedMails { get; set; }

		public virtual bool? IsLinkTrackingEnabled { get; set; }

		public virtual bool? RewriteUrlsInAttachmentsTrustedMails { get; set; }

		public virtual bool? RewriteHostnamesTrustedMails { get; set; }

		public virtual bool? RewriteUrlsInAttachmentsUntrustedMails { get; set; }

		public virtual bool? RewriteHostnamesUntrustedMails { get; set; }
	}
}
