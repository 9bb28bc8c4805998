using System;

namespace Brarebex.EvdaDor
{
	/// <summary>
	/// The roles a server of the product runs in. A set of roles is a combination of the flags.
	/// </summary>
	[Flags]
	public enum EvdaDorRoles
	{
		None = 0,
		Gateway = 1,
		Management = 2,
		Local = 4,
		Intranet = 8,
		EnqsigWebPortal = 16,
		LocalMailGw = 32,
		ManagementService = 64,
		Configuration = 128,
		AutomaticRootCertificateUpdate = 256,
		CorporateRole = 512,
		FilesynchronizationService = 1024,
		ProcessingServers = 2048,
		IntranetRole = Intranet,
		WebPortal = EnqsigWebPortal
	}
}
