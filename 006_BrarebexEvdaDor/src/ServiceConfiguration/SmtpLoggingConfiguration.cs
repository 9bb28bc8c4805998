/*
 * Bundles the SMTP logging switches for inbound and outbound mail, a target path and a set of
 * domain patterns, all fixed at construction.
 */
using System.Collections.Generic;
using System.IO;

using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.ServiceConfiguration
{
	public sealed class SmtpLoggingConfiguration
	{
		public bool IsEnabledForInboundMails { get; }
		public bool IsEnabledForOutboundMails { get; }

		public string Path { get; private set; }

		public IEnumerable<string> DomainPatterns { get; }

		/// <summary>
		/// The argument order puts outbound before inbound, the reverse of the property
		/// declarations.
		/// </summary>
		public SmtpLoggingConfiguration(bool isEnabledForOutboundMails, bool isEnabledForInboundMails, string path, IEnumerable<string> domainPatterns)
		{
			IsEnabledForOutboundMails = isEnabledForOutboundMails;
			IsEnabledForInboundMails = isEnabledForInboundMails;
			Path = path;
			DomainPatterns = domainPatterns.EmptyIfNull();
		}
	}
}
