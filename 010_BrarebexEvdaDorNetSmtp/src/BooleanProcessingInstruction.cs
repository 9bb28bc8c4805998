using System.Diagnostics.CodeAnalysis;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A processing instruction that holds a boolean value.
	/// </summary>
	[SuppressMessage("Design", "CA1028:Enum Storage should be Int32", Justification = "Needed to store in database")]
	public sealed class BooleanProcessingInstruction : ProcessingInstruction
	{
		/// <summary>
		/// Gets or sets the value of the processing instruction.
		/// </summary>
		public bool Value { get; set; }

		/// <summary>
		/// Ctor. Creates a new <see cref="BooleanProcessingInstruction"/> with the given name and value.
		/// </summary>
		/// <param name="name">The name of the instruction.</param>
		/// <param name="value">The value of the instruction.</param>
		public BooleanProcessingInstruction(string name, bool value) : base(name)
		{
			// Stored as given; the name is handled by the base class.
			Value = value;
		}
	}
}
