using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Tells that the symmetric (PDF) encryption password of a partner was set or cleared.
	/// </summary>
	public sealed class SymmetricKeyChangedEventArgs : EventArgs
	{
		public SymmetricKeyChangedEventArgs(EmailAddress address, bool isPasswordSet)
		{
			Address = address;
			IsPasswordSet = isPasswordSet;
		}

		public EmailAddress Address { get; }

		public bool IsPasswordSet { get; }
	}
}
