using System;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The signing and encryption settings that apply to one recipient.
	/// </summary>
	public sealed class RecipientSignatureSettings
	{
		public RecipientSignatureSettings([NotNull] EmailAddress address, [NotNull] SigningAndEncryptionSettings settings)
		{
			Address = address ?? throw new ArgumentNullException(nameof(address));
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
		}

		public EmailAddress Address { get; }

		public SigningAndEncryptionSettings Settings { get; }
	}
}
