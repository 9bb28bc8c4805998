using System.Collections.Generic;
using System.ServiceModel;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The service of the privileged helper process that does what the service account may not.
	/// </summary>
	[ServiceContract]
	public interface IPrivilegedServiceManagementController
	{
		/// <summary>
		/// Adds the certificates (DER, or PKCS#12 with their private key) to the Windows stores their types belong to and
		/// returns the thumbprints of those added.
		/// </summary>
		[OperationContract]
		IList<string> AddCertificates(IList<byte[]> certificates);
	}
}
