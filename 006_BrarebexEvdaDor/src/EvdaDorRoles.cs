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
		// The management role under the name the portal and the partner service use; the portal's file
		// synchronisation service takes it too, so the other roles pull what both replicate.
		ManagementService = Management,
		Configuration = 128,
		AutomaticRootCertificateUpdate = 256,
		CorporateRole = 512,
		FilesynchronizationService = ManagementService,
		ProcessingServers = 2048,
		IntranetRole = Intranet,
		WebPortal = EnqsigWebPortal
	}
}
