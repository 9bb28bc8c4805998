using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Protects data stored in the database with the service's encryption password.
	/// </summary>
	public interface ISecureDataService
	{
		/// <summary>
		/// Runs <paramref name="action"/> with the password that protects the data it writes.
		/// </summary>
		TResult Protect<TResult>(Func<string, TResult> action);

		/// <summary>
		/// Runs <paramref name="action"/> with the password that removes the protection of the data it reads.
		/// </summary>
		TResult Unprotect<TResult>(Func<string, TResult> action);
	}
}
