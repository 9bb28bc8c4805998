using System;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// A recipient of an SMTP envelope (RCPT TO).
	/// </summary>
	/// <remarks>
	/// Recipients are equal when their addresses are equal, so collections of recipients match them
	/// by address.
	/// </remarks>
	[Serializable]
	public sealed class Recipient : IEquatable<Recipient>
	{
		/// <summary>
		/// Gets the address of the recipient.
		/// </summary>
		[NotNull]
		public EmailAddress Address { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="Recipient"/> class.
		/// </summary>
		/// <param name="address">The address of the recipient.</param>
		public Recipient([NotNull] EmailAddress address)
		{
			Address = address ?? throw new ArgumentNullException(nameof(address));
		}

		/// <summary>
		/// Creates a copy of the recipient.
		/// </summary>
		public Recipient Clone()
		{
			return new Recipient(Address);
		}

		/// <inheritdoc />
		public bool Equals(Recipient other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			return ReferenceEquals(this, other) || Address.Equals(other.Address);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as Recipient);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			return Address.GetHashCode();
		}

		/// <inheritdoc />
		public override string ToString()
		{
			return Address.ToString();
		}
	}
}
