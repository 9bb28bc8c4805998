namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	///     Implements a processing instruction with a single string value.
	/// </summary>
	public sealed class StringProcessingInstruction : ProcessingInstruction
	{
		/// <summary>
		///     Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		public string Value { get; private set; }

		/// <summary>
		///     Initializes a new instance of the <see cref="StringProcessingInstruction" /> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="value">The string-typed value.</param>
		public StringProcessingInstruction(string name, string value)
			: base(name)
		{
			// Stored unchanged; null is accepted here.
			Value = value;
		}
	}
}
