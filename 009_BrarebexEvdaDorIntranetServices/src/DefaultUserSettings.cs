using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Provides default settings for users.
	/// </summary>
	public class DefaultUserSettings
	{
		/// <summary>
		/// References to the content filter sets applied to users by default, one for each
		/// direction.
		/// </summary>
		public ContentFilterSetReference InboundContentFilterSet { get; set; }

		public ContentFilterSetReference OutboundContentFilterSet { get; set; }
	}
}
