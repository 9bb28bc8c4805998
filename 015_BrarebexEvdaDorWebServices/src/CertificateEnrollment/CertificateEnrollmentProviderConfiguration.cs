using System;

using Brarebex.EvdaDor.Security.Cryptography;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	/// <summary>
	/// A certificate authority certificates are enrolled at, with the account this installation
	/// has there.
	/// </summary>
	[Serializable]
	public class CertificateEnrollmentProviderConfiguration
	{
		/// <summary>
		/// Gets or sets the id of the provider, which enrollment requests name it by.
		/// </summary>
		public Guid Id { get; set; }

		public string Name { get; set; }

		public CertificateProviderType ProviderType { get; set; }

		/// <summary>
		/// Gets or sets the URL of the enrollment service, or <c>null</c> for the one the certificate authority publishes.
		/// </summary>
		public Uri ServiceUrl { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// Gets or sets the API key of the account, for the certificate authorities that authenticate with one.
		/// </summary>
		public string ApiKey { get; set; }

		/// <summary>
		/// Gets or sets the thumbprint of the certificate the account authenticates with, for the certificate authorities that require one.
		/// </summary>
		public string ClientCertificateThumbprint { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether certificates enrolled through the provider are published to OpenKeys.
		/// </summary>
		public bool PublishToOpenKeys { get; set; }
	}
}
