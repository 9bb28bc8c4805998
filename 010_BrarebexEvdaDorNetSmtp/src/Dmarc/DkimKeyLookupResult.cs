using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
	/// <summary>
	/// Represents an DKIM key lookup result.
	/// </summary>
	public class DkimKeyLookupResult
	{
		/// <summary>
		/// The status of the lookup operation.
		/// </summary>
		public DkimSignatureFailures Status { get; }

		/// <summary>
		/// The resolved key or null if the lookup wasn't successful.
		/// </summary>
		public DkimPublicKey Key { get; }

		/// <summary>
		/// Error results always carry a null key, and Success always carries Ok, so callers can
		/// test Status alone to know whether Key is set.
		/// </summary>
		private DkimKeyLookupResult(DkimSignatureFailures status, DkimPublicKey key)
		{
			Status = status;
			Key = key;
		}

		/// <summary>
		/// Builds an <see cref="DkimKeyLookupResult" /> instance that has an error status.
		/// </summary>
		/// <param name="status">The lookup status.</param>
		/// <returns>An <see cref="DkimKeyLookupResult" /> instance that has an error status.</returns>
		public static DkimKeyLookupResult Error(DkimSignatureFailures status)
		{
			return new DkimKeyLookupResult(status, null);
		}

		/// <summary>
		/// Builds an <see cref="DkimKeyLookupResult" /> instance that has an successful status.
		/// </summary>
		/// <param name="key">The sccuesfully resolved key.</param>
		/// <returns>An <see cref="DkimKeyLookupResult" /> instance that has an successful status.</returns>
		public static DkimKeyLookupResult Success(DkimPublicKey key)
		{
			// The key is stored as given and is not checked for null.
			return new DkimKeyLookupResult(DkimSignatureFailures.Ok, key);
		}
	}
}
