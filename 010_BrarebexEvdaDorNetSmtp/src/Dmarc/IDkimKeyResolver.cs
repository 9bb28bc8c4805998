using System.Threading;
using System.Threading.Tasks;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Defines an interface to lookup DKIM keys. <see cref="ResolveAsync"/>
	/// </summary>
	public interface IDkimKeyResolver
	{
		/// <summary>
		/// Resolve a DKIM key from a decoupled source.
		/// </summary>
		/// <param name="domainIdentifier">The domain that is queried.</param>
		/// <param name="namespaceSelector">The selector within the <paramref name="domainIdentifier"/>.</param>
		/// <param name="trace">The <see cref="Trace"/> object to append debug information to.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>An awaitable task.</returns>
		[NotNull]
		Task<DkimKeyLookupResult> ResolveAsync([NotNull] string domainIdentifier,
			[NotNull] string namespaceSelector, Trace trace, CancellationToken cancellationToken);

		/// <summary>
		/// The query method that is used.
		/// </summary>
		DkimKeyQueryMethod Method { get; }
	}
}
