namespace Brarebex.EvdaDor.Security.Cryptography
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    using JetBrains.Annotations;

    using Brarebex.Configuration;
    using Brarebex.EvdaDor.Security;
    using Brarebex.EvdaDor.Security.KeyManagement;
    using Brarebex.EvdaDor.WebServices;
    using Brarebex.Security.Cryptography.Keys;

    /// <summary>
    /// The partner setting with domain trust
    /// </summary>
    [Table("SettingWithDomainTrust", Schema = "Partner")]
    public class PartnerSettingWithDomainTrust
    {
        /// <summary>
        /// Gets or sets the domain.
        /// </summary>
        /// <value>
        /// The domain.
        /// </value>
        [Key]
        [Column(Order = 0)]
        [StringLength(255)]
        public virtual string Domain { get; set; }

        /// <summary>
        /// Gets or sets the signature algorithm.
        /// </summary>
        /// <value>
        /// The signature algorithm.
        /// </value>
        public virtual MessageIntegrityCheckAlgorithm? SignatureAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the encryption algorithm.
        /// </summary>
        /// <value>
        /// The encryption algorithm.
        /// </value>
        public virtual EncryptionAlgorithm? EncryptionAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the preferred technology.
        /// </summary>
        /// <value>
        /// The preferred technology.
        /// </value>
        public virtual CryptographicTechnologyPreference? PreferredTechnology { get; set; }

        /// <summary>
        /// Gets or sets the symmetric encryption password.
        /// </summary>
        /// <value>
        /// The symmetric encryption password.
        /// </value>
        public virtual byte[] SymmetricEncryptionPassword { get; set; }

        /// <summary>
        /// Gets or sets the inbound content filter set.
        /// </summary>
        /// <value>
        /// The inbound content filter set.
        /// </value>
        [StringLength(255)]
        public virtual string InboundContentFilterSet { get; set; }

        /// <summary>
        /// Gets or sets the outbound content filter set.
        /// </summary>
        /// <value>
        /// The outbound content filter set.
        /// </value>
        [StringLength(255)]
        public virtual string OutboundContentFilterSet { get; set; }

        /// <summary>
        /// Gets or sets the are algorithms pinned.
        /// </summary>
        /// <value>
        /// The are algorithms pinned.
        /// </value>
        public virtual bool? AreAlgorithmsPinned { get; set; }

        /// <summary>
        /// Gets or sets the encryption padding algorithm.
        /// </summary>
        /// <value>
        /// The encryption padding algorithm.
        /// </value>
        public virtual RsaEncryptionPadding? EncryptionPaddingAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the signature padding algorithm.
        /// </summary>
        /// <value>
        /// The signature padding algorithm.
        /// </value>
        public virtual RsaSignaturePadding? SignaturePaddingAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets the type of the URL protection.
        /// </summary>
        /// <value>
        /// The type of the URL protection.
        /// </value>
        public virtual UrlProtectionType? UrlProtectionUntrustedMails { get; set; }

        /// <summary>
        /// Gets or sets the type of the URL protection.
        /// </summary>
        /// <value>
        /// The type of the URL protection.
        /// </value>
        public virtual UrlProtectionType? UrlProtectionTrustedMails { get; set; }

        /// <summary>
        /// Gets or sets is link tracking enabled.
        /// </summary>
        /// <value>
        /// Is link tracking enabled.
        /// </value>
        public virtual bool? IsLinkTrackingEnabled { get; set; }

        /// <summary>
        /// Gets or sets Rewrite URLs in attachments Trusted mails.
        /// </summary>
        /// <value>
        /// Rewrite URLs in attachments Trusted mails.
        /// </value>
        public virtual bool? RewriteUrlsInAttachmentsTrustedMails { get; set; }

        /// <summary>
        /// Gets or sets Rewrite Hostnames Trusted mails.
        /// </summary>
        /// <value>
        /// Rewrite Hostnames Trusted mails.
        /// </value>
        public virtual bool? RewriteHostnamesTrustedMails { get; set; }

        /// <summary>
        /// Gets or sets Rewrite URLs in attachments Un-Trusted mails.
        /// </summary>
        /// <value>
        /// Rewrite URLs in attachments Un-Trusted mails.
        /// </value>
        public virtual bool? RewriteUrlsInAttachmentsUntrustedMails { get; set; }

        /// <summary>
        /// Gets or sets Rewrite Hostnames Un-Trusted mails. 
        /// </summary>
        /// <value>
        /// Rewrite Hostnames Un-Trusted mails.
        /// </value>
        public virtual bool? RewriteHostnamesUntrustedMails { get; set; }

        /// <summary>
        /// Gets or sets the gravity for content filtering.
        /// </summary>
        /// <value>
        /// The gravity for content filtering.
        /// </value>
        public virtual int? Gravity { get; set; }

        /// <summary>
        /// Gets or sets the level of trust for content filtering.
        /// </summary>
        /// <value>
        /// The level of trust for content filtering.
        /// </value>
        public virtual int? LevelOfTrust { get; set; }

        /// <summary>
        /// Gets or sets the date of creation.
        /// </summary>
        /// <value>
        /// The date of creation.
        /// </value>
        public virtual DateTime? Created { get; set; }

        /// <summary>
        /// Gets or sets the value associated with the <see cref="IPAddressRangeConfiguration"/>
        /// </summary>
        [CanBeNull]
        public virtual byte[] IPAddressData { get; set; }

        /// <summary>
        /// Gets or sets the last modified date.
        /// </summary>
        /// <value>
        /// The last modified date.
        /// </value>
        public virtual DateTime? IPAddressDataLastModified { get; set; }

        /// <summary>
        /// Gets or sets bitmask for the configured connection security requirements.
        /// </summary>
        public virtual short? RequiredConnectionSecurity { get; set; }

        /// <summary>
        /// Gets or sets the encoded collection of domain certificates.
        /// </summary>
        [Column("Certificates")]
        public virtual byte[] CertificateData { get; set; }

        /// <summary>
        /// Gets or sets the user count.
        /// </summary>
        /// <value>
        /// The user count.
        /// </value>
        public virtual int UserCount { get; set; }

        /// <summary>
        /// Gets or sets the domain certificate count.
        /// </summary>
        /// <value>
        /// The domain certificate count.
        /// </value>
        public virtual int DomainCertificateCount { get; set; }
    }
}
