/*
 * Loads the Public Suffix List in the background as soon as an instance is built, and answers
 * organizational-domain lookups from it once loaded; until then lookups throw
 * NotInitializedException. Exception domains can be added at any time. They are collected in a set
 * and applied to the list immediately if it is loaded, or right after a later load. A failed
 * download or parse logs a warning and schedules another attempt after RetryTimeout, repeating
 * until one succeeds.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Diagnostics;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;

namespace Brarebex.EvdaDor.Net
{
	/// <summary>
	/// Provides methods for using the <see href="https://publicsuffix.org/list/">Public Suffix List</see>.
	/// </summary>
	[UsedImplicitly]
	public class PublicSuffixListService : IPublicSuffixList
	{
		private static readonly Uri PublicSuffixListUrl = new Uri("https://publicsuffix.org/list/public_suffix_list.dat");
		private readonly Lazy<HttpClient> _HttpClient;
		/// <summary>
		/// Case-insensitive, so adding the same domain with different casing keeps one entry.
		/// </summary>
		private readonly HashSet<string> _ExceptionDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly Trace _Trace = new Trace("Brarebex.EvdaDor.Net.PublicSuffixListService");
		private PublicSuffixList _PublicSuffixList;

		// virtual for testing purposes
		[ContractAnnotation("=> notnull")]
		protected virtual HttpClient GetHttpClient()
		{
			// do not use default import because they are configurable with the server/proxy settings
			return new HttpClient();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PublicSuffixListService" /> class.
		/// </summary>

		public PublicSuffixListService(IDiagnosticsService diagnosticsService)
		{
			// Lazy defers the virtual GetHttpClient until LoadAsync first needs a client.
			_HttpClient = new Lazy<HttpClient>(GetHttpClient);

			// fire-and-forget
			Task.Run(LoadAsync);

			diagnosticsService.RegisterTraceCategory("Public Suffix List handling",_Trace);
		}

		/// <inheritdoc />
		public void AddExceptionDomains(IEnumerable<string> exceptionDomains)
		{
			foreach (var exceptionDomain in exceptionDomains)
				_ExceptionDomains.TryAdd(exceptionDomain);

			_PublicSuffixList?.AddExceptionDomains(_ExceptionDomains);
		}

		/// <inheritdoc />
		public string GetOrganizationalDomainOrNull(string domain, bool allowInvalidTlds = true)
		{
			if (_PublicSuffixList == null)
			{
				throw new NotInitializedException("The Public Suffix List is not yet ready.");
			}

			return _PublicSuffixList.GetOrganizationalDomainOrNull(domain, allowInvalidTlds);
		}

		/// <summary>
		/// Gets the retry timeout after a load error. Exposed as a property for testing purposes.
		/// </summary>
		protected virtual TimeSpan RetryTimeout => TimeSpan.FromSeconds(30);

		/// <summary>
		/// Downloads and loads the Public Suffix list.
		/// </summary>
		protected virtual async Task LoadAsync()
		{
			try
			{
				// A retry that runs after a successful load does nothing.
				if (_PublicSuffixList != null) return;
				// One 30-second budget covers both the request and the parsing of the streamed
				// body.
				using (var cancellationTokenSource = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30)))
				{
					var response = await _HttpClient.Value.GetAsync(
						                                  PublicSuffixListUrl,
						                                   HttpCompletionOption.ResponseHeadersRead,
						                                   cancellationTokenSource.Token);
					// A non-success HTTP status throws here and takes the same retry path as a
					// network error.
					var publicSuffixList = await PublicSuffixList.LoadAsync(
						                           await
							                           response
								                           .EnsureSuccessStatusCode()
								                           .Content
								                           .ReadAsStreamAsync(),
						                           cancellationTokenSource.Token);

					_PublicSuffixList = publicSuffixList;
					// Reapplies exception domains that were added before the list was ready.
					_PublicSuffixList.AddExceptionDomains(_ExceptionDomains);
					return;
				}
			}
			catch (Exception ex)
			{
				_Trace.ExceptionAsWarning(7829, ex,"Failed to download the public suffix list. EvdaDor needs access to {0}. Actions which rely on this resource will not work correctly until this issue is resolved. Retrying in {1:N0} seconds. Error: {2}", PublicSuffixListUrl, RetryTimeout.TotalSeconds, ex.Message);

				// The task is not awaited; each failed attempt schedules the next, so retries
				// continue every RetryTimeout until a load succeeds.
				Dispatcher.RegisterCallback(RetryTimeout, () => { LoadAsync(); });
			}
		}
	}
}
