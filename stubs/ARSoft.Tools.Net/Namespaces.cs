// Replacement for ARSoft.Tools.Net: its DNS types hand their queries on to the DnsClient 1.8.0
// package. The files in the build so far only import the namespace; the DNS types come with the
// files that use them.
namespace ARSoft.Tools.Net
{
	internal static class NamespaceMarker
	{
	}
}
