namespace Brarebex.EvdaDor.Cryptography
{
	/// <summary>
	/// None is the default value and means no status was set.
	/// </summary>
	public enum CertificateEnrollmentStatus
	{
		None,

		/// <summary>
		/// Indicates that the request was sent but a response was not received.
		/// </summary>
		Pending,

		/// <summary>
		/// Indicates that the response was received and the certificate was partially or completely issued.
		/// </summary>
		Success,

		/// <summary>
		/// Indicates that the request was sent but processing did not complete due to an error.
		/// </summary>
		Failed,

		/// <summary>
		/// Indicates that the request has been made but processing will begin in the future.
		/// </summary>
		Queued,

		/// <summary>
		/// Indicates that the CA is in the process of generating a key pair.
		/// </summary>
		GeneratingKey
	}
}
