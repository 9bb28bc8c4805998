using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Extension to allow full serialization, also for SmtpHeader with the Struct Guid as field type for the Value property.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Backward compatibility")]
	[SuppressMessage("Design", "CA1028:Enum Storage should be Int32", Justification = "Needed to store in database")]
	public class GuidSmtpHeader : UnstructuredHeader
	{
		/// <summary>
		/// Gets the value of the header.
		/// </summary>
		public Guid Value { get; }

		/// <summary>
		/// Creates a new SmtpHeader with the specified name and value.
		/// </summary>
		/// <param name="name">The name of the header.</param>
		/// <param name="value">The unstructured value of the header.</param>
		public GuidSmtpHeader(string name, Guid value) : base(name, value.ToString())
		{
			Value = value;
		}

		/// <summary>
		/// Creates a new instance of <see cref="GuidSmtpHeader"/> with a given name and raw value. The raw value
		/// is parsed as a <see cref="Guid"/>.
		/// </summary>
		/// <param name="name">The name of the header.</param>
		/// <param name="rawValue">The raw value of the header.</param>
		[JsonConstructor]
		public GuidSmtpHeader(string name, string rawValue) : base(name, rawValue)
		{
			// Throws a FormatException when the raw value is not a GUID, so deserialization fails
			// instead of yielding an empty GUID.
			Value = Guid.Parse(rawValue);
		}

		/// <summary>
		/// The new header replaces the existing one outright.
		/// </summary>
		public override SmtpHeader Merge(SmtpHeader existingHeader)
		{
			return this;
		}
	}
}
