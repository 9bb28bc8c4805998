namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Defines a header by its name and how its value is parsed.
	/// </summary>
	/// <typeparam name="T">The type of the parsed header.</typeparam>
	public interface ISmtpHeaderDefinition<out T> where T : SmtpHeader
	{
		/// <summary>
		/// Gets the name of the header.
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Parses the value of the header.
		/// </summary>
		/// <param name="value">The header value.</param>
		/// <returns>The parsed header.</returns>
		T Parse(string value);
	}
}
