using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// Describes one key of one address that a key store added, updated or removed.
	/// </summary>
	public sealed class KeyStoreChangedEventArgs : EventArgs
	{
		public KeyStoreChangedEventArgs(KeyStoreChangeAction action, EmailAddress address, MailKeyReference key)
		{
			Action = action;
			Address = address;
			Key = key;
		}

		public KeyStoreChangeAction Action { get; }

		public EmailAddress Address { get; }

		public MailKeyReference Key { get; }
	}
}
