// Stand-in for EVO's HTML element: it renders no HTML, it keeps the text the markup holds.
using System.Net;
using System.Text.RegularExpressions;

namespace EvoPdf
{
	/// <summary>
	/// An HTML fragment placed on a page as its text: scripts, styles and the head are dropped, block elements and
	/// line breaks start new lines, entities are decoded.
	/// </summary>
	public class HtmlToPdfElement
	{
		private static readonly Regex DroppedElementPattern = new Regex("<(script|style|head)\\b.*?</\\1\\s*>", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
		private static readonly Regex LineBreakTagPattern = new Regex("<(br|/?(p|div|h[1-6]|li|tr|table|ul|ol|blockquote|pre))\\b[^>]*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		private static readonly Regex TagPattern = new Regex("<!--.*?-->|<[^>]*>", RegexOptions.Compiled | RegexOptions.Singleline);
		private static readonly Regex SpacePattern = new Regex("[ \\t\\r\\f\\v]+", RegexOptions.Compiled);
		private static readonly Regex BlankLinesPattern = new Regex("\\n\\s*\\n\\s*(\\n\\s*)+", RegexOptions.Compiled);

		public HtmlToPdfElement(string htmlString, string baseUrl)
		{
			HtmlString = htmlString;
			BaseUrl = baseUrl;
		}

		public string HtmlString { get; }

		/// <summary>
		/// Kept as given; the stand-in loads no resources.
		/// </summary>
		public string BaseUrl { get; }

		internal string Text
		{
			get
			{
				string html = DroppedElementPattern.Replace(HtmlString ?? string.Empty, string.Empty);
				html = SpacePattern.Replace(html.Replace("\n", " "), " ");
				html = LineBreakTagPattern.Replace(html, "\n");
				string text = WebUtility.HtmlDecode(TagPattern.Replace(html, string.Empty));
				text = Regex.Replace(text, " *\\n *", "\n");
				return BlankLinesPattern.Replace(text, "\n\n").Trim();
			}
		}
	}
}
