using System.Threading;
using System.Threading.Tasks;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// Looks a recipient's certificates and PGP keys up in external sources.
	/// </summary>
	public interface ICryptographicKeyLookupService
	{
		Task<CryptographicKeyLookupResult> FindAsync(EmailAddress address, CryptographicKeyLookupBehaviour behaviour, CancellationToken cancellationToken);
	}
}
