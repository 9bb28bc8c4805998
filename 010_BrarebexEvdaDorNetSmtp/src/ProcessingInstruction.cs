using System;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// An instruction, found in a mail, on how the gateway should process it.
	/// </summary>
	/// <remarks>
	/// Instructions are identified by their name: two instructions with the same name are equal,
	/// whatever their values, because a mail can carry each instruction only once.
	/// </remarks>
	public abstract class ProcessingInstruction : IEquatable<ProcessingInstruction>
	{
		/// <summary>
		/// Gets the name of the instruction.
		/// </summary>
		[NotNull]
		public string Name { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessingInstruction"/> class.
		/// </summary>
		/// <param name="name">The name of the instruction.</param>
		protected ProcessingInstruction([NotNull] string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			Name = name;
		}

		/// <inheritdoc />
		public bool Equals(ProcessingInstruction other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			return ReferenceEquals(this, other) || string.Equals(Name, other.Name, StringComparison.Ordinal);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as ProcessingInstruction);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return StringComparer.Ordinal.GetHashCode(Name);
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return Name;
		}
	}
}
