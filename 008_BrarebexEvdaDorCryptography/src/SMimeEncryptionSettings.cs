/*
 * S/MIME encryption settings that carry the recipients of an enveloped message.
 */
using JetBrains.Annotations;

using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Cryptography
{
	public sealed class SMimeEncryptionSettings : EncryptionSettings
	{
		[NotNull]
		public IEnumerable<EnvelopedMessageRecipient> Recipients { get; }

		public SMimeEncryptionSettings([NotNull] IEnumerable<EnvelopedMessageRecipient> recipients)
		{
			// A null recipient sequence is rejected at construction, so Recipients is not set to
			// null by this constructor.
			if (recipients == null)
			{
				throw new ArgumentNullException(nameof(recipients));
			}

			Recipients = recipients.Execute();
		}
	}
}
