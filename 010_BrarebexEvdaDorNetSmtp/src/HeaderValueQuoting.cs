namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// This property defines how a property value is serialized to a string.
	/// </summary>
	public enum HeaderValueQuoting
	{
		/// <summary>
		/// The value is serialized without quotation marks, e.g. text/html
		/// </summary>
		None,

		/// <summary>
		/// The value may have quotation marks, e.g. text/html ; charset="utf-8"
		/// </summary>
		WhenRequired,

		/// <summary>
		/// The value always has quotation marks, e.g. "text/html" ; "charset"="utf-8"
		/// </summary>
		Always
	}
}
