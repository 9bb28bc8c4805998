/*
 * Abstract base for certificate operations that target one subject and, optionally, a mail
 * address; each subclass supplies the asynchronous work in Execute.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	[Serializable]
	public abstract class CertificateRequest
	{
		protected CertificateRequest([NotNull] string subjectDistinguishedName, [CanBeNull] EmailAddress mailAddress)
		{
			// A null subject is rejected here, so every derived request starts with a subject
			// name, while the mail address may stay null.
			SubjectDistinguishedName = subjectDistinguishedName ?? throw new ArgumentNullException(nameof(subjectDistinguishedName));
			MailAddress              = mailAddress;
		}

		public string SubjectDistinguishedName { get; set; }

		public EmailAddress MailAddress { get; set; }

		public abstract Task Execute();
	}
}
