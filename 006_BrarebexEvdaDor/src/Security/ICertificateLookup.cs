using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Finds certificates for a query.
	/// </summary>
	public interface ICertificateLookup
	{
		IEnumerable<X509Certificate2> Lookup(CertificateLookupQuery query);
	}
}
