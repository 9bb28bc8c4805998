/*
 * Revocation request that identifies a certificate by a numeric identifier and a serial, and holds
 * a hashed revocation password; all three are get-only.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	public class DfnCertificateRevocationRequest : CertificateRevocationRequest
	{
		/// <summary>
		/// Integer set once by the constructor; no range is checked.
		/// </summary>
		public int RaId { get; }

		public string Serial { get; }

		public byte[] RevocationPasswordSha1Hash { get; }

		public DfnCertificateRevocationRequest(int raId, [NotNull] string serial, [NotNull] byte[] revocationPasswordSha1Hash, [NotNull] EmailAddress mailAddress, [NotNull] string subjectDistinguishedName)
			: base(subjectDistinguishedName, mailAddress)
		{
			RaId = raId;
			// Serial and hash must be non-null; the subject and address go to the base
			// constructor, which runs first.
			Serial = serial ?? throw new ArgumentNullException(nameof(serial));
			RevocationPasswordSha1Hash = revocationPasswordSha1Hash ?? throw new ArgumentNullException(nameof(revocationPasswordSha1Hash));
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so the request is used only as data.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
