using System;
using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor.ProxySystem;

namespace Brarebex.EvdaDor
{
	/// <summary>
	/// Base of the validation steps that check an address of an SMTP session, with the session's
	/// connection context.
	/// </summary>
	[PublicAPI]
	public abstract class AddresseeValidation
	{
		private EmailAddress _Sender;

		/// <summary>
		/// Gets the sender of the mail; derived steps may replace it.
		/// </summary>
		[NotNull]
		public EmailAddress Sender
		{
			get => _Sender;
			protected set => _Sender = value ?? throw new ArgumentNullException(nameof(value));
		}

		/// <summary>
		/// Gets the context of the SMTP connection the address was received on.
		/// </summary>
		public ConnectionContext ConnectionContext { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AddresseeValidation"/> class.
		/// </summary>
		/// <param name="sender">The sender of the mail.</param>
		/// <param name="connectionContext">The context of the SMTP connection.</param>
		protected AddresseeValidation([NotNull] EmailAddress sender, ConnectionContext connectionContext)
		{
			Sender = sender;
			ConnectionContext = connectionContext;
		}
	}
}
