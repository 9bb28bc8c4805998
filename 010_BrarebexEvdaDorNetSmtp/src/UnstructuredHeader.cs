using System.Collections.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A header whose value is plain text without inner structure, e.g. Subject. The value is kept
	/// as it is and folded only when the header is written.
	/// </summary>
	public abstract class UnstructuredHeader : SmtpHeader
	{
		private readonly string _RawValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="UnstructuredHeader"/> class.
		/// </summary>
		/// <param name="name">The name of the header.</param>
		/// <param name="rawValue">The decoded value of the header. Null is kept as an empty value.</param>
		protected UnstructuredHeader(string name, string rawValue)
			: base(name)
		{
			_RawValue = rawValue ?? string.Empty;
		}

		/// <inheritdoc />
		public override string RawValue => _RawValue;

		internal override IEnumerable<string> Serialize()
		{
			return Serialize(RawValue);
		}
	}
}
