namespace Brarebex.Net
{
	/// <summary>
	/// Represents one "name=value" tag of a tag-list TXT record (RFC 6376, section 3.2).
	/// </summary>
	public sealed class DnsTxtRecordTag
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DnsTxtRecordTag" /> class.
		/// </summary>
		public DnsTxtRecordTag(string key, string value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>
		/// Gets the tag name, which is case-sensitive.
		/// </summary>
		public string Key { get; }

		/// <summary>
		/// Gets the tag value without surrounding whitespace; whitespace inside the value is kept.
		/// </summary>
		public string Value { get; }
	}
}
