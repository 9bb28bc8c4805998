namespace Brarebex.EvdaDor.Configuration.CommonServices
{
	// The services the roles share are configured in this namespace. The replication service imports
	// it without using any of its types yet.
	internal static class NamespaceDoc
	{
	}
}
