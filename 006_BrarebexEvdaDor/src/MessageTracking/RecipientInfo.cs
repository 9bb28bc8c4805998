using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// A recipient of a mail as recorded by the message tracking, for example a recipient whose key was not found.
	/// </summary>
	[Serializable]
	public sealed class RecipientInfo
	{
		public RecipientInfo(EmailAddress address)
		{
			Address = address ?? throw new ArgumentNullException(nameof(address));
		}

		public EmailAddress Address { get; }

		public override string ToString()
		{
			return Address.ToString();
		}
	}
}
