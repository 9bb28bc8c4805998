namespace Brarebex.EvdaDor.Archiving.Elements
{
	// The mail gateway configuration service imports this namespace without using any of its types yet.
	internal static class NamespaceDoc
	{
	}
}
