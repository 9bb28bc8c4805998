using System.Collections.Concurrent;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Represents an <see cref="SmtpHeaderDefinition"/>, which describes how an SMTP header should be treated.
	/// </summary>
	public abstract class SmtpHeaderDefinition
	{
		/// <summary>
		/// Gets the name of the header this definition describes.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SmtpHeaderDefinition"/> class.
		/// </summary>
		/// <param name="name">The name of the header.</param>
		protected SmtpHeaderDefinition(string name)
		{
			// The name is also the registry key in SmtpHeader, where it is matched without regard
			// to case.
			Name = name;
		}
		/// <summary>
		/// Parses a value and returns the corresponding <see cref="SmtpHeader"/>.
		/// </summary>
		/// <param name="value">The header value.</param>
		/// <returns></returns>
		protected internal abstract SmtpHeader ParseValue(string value);
	}
}
