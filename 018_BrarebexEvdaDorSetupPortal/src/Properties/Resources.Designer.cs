using System.Globalization;
using System.Resources;

namespace Brarebex.EvdaDor.Setup.Portal.Properties
{
	/// <summary>The strings of Resources.resx.</summary>
	internal static class Resources
	{
		private static readonly ResourceManager ResourceManager = new ResourceManager("Brarebex.EvdaDor.Setup.Portal.Properties.Resources", typeof(Resources).Assembly);

		internal static CultureInfo Culture { get; set; }

		internal static string InstallationPathViewModel_ValidationError_Header => ResourceManager.GetString(nameof(InstallationPathViewModel_ValidationError_Header), Culture);

		internal static string InstallationPathViewModel_ValidationError_NoPath => ResourceManager.GetString(nameof(InstallationPathViewModel_ValidationError_NoPath), Culture);

		internal static string RootViewModel_SupportContactUrl => ResourceManager.GetString(nameof(RootViewModel_SupportContactUrl), Culture);
	}
}
