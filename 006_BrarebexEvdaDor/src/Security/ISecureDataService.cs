using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Protects sensitive data with the service's master secret.
	/// </summary>
	public interface ISecureDataService
	{
		/// <summary>
		/// Raised after the master secret changed; the arguments re-protect data protected with the old one.
		/// </summary>
		event EventHandler<ServiceEncryptionKeyChangedEventArgs> ServiceEncryptionKeyChanged;

		byte[] Protect([NotNull] string input);

		string UnprotectString([NotNull] byte[] buffer, string recoveryPassword = null);
	}
}
