/*
 * Settings for a certificate request: subject, key size, whether the private key can be exported,
 * and alternate subject names.
 */
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices.SystemInformation
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public class CertificateRequest
	{
		public string SubjectName { get; set; }

		public bool IsPrivateKeyExportable { get; set; }

		public int Keysize { get; set; }

		public List<string> AlternateSubjectNames { get; set; }

		/// <summary>
		/// The list starts empty so names can be added directly, while Keysize defaults to 0.
		/// </summary>
		public CertificateRequest()
		{
			AlternateSubjectNames = new List<string>();
		}
	}
}
