/*
 * Asynchronously fetches, for an API key, the DigiCert organizations and products together as one
 * named tuple.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Cryptography
{
	public interface IDigiCertConfigurationProvider
	{
		Task<(IEnumerable<DigiCertOrganization> Organizations, IEnumerable<DigiCertProduct> Products)> GetDigiCertConfigurationAsync(string apiKey);
	}
}
