/*
 * Settings for sending mail through a relay host and port, with optional authentication and the
 * transport security inherited from the base classes. ToString builds a one-line summary that
 * includes only the parts that are set.
 */
using System;
using System.Text;
using Brarebex;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class SmarthostDispatcherConfiguration : SmtpDispatcherConfiguration
	{
		public SmarthostDispatcherConfiguration()
		{
			// Authentication starts as a disabled instance, so ToString can read IsEnabled without
			// first checking for null.
			Authentication = new NetworkAuthenticationConfiguration();
		}

		public string Smarthost { get; set; }

		public int Port { get; set; }

		public NetworkAuthenticationConfiguration Authentication { get; set; }

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(Smarthost);
			builder.Append(":");
			builder.Append(Port);

			// The user name is appended only while authentication is enabled, as in "host:587,
			// authentication user1".
			if (Authentication.IsEnabled)
			{
				builder.Append(", authentication ");
				builder.Append(Authentication.Username);
			}

			// With no security chosen, the whole ", using ..." clause is left out.
			if (ConnectionSecurity != ConnectionSecurity.None)
			{
				builder.Append(", using ");
				// For example, host:587 with MandatoryStartTls gives "host:587, using mandatory
				// STARTTLS".
				switch (ConnectionSecurity)
				{
					case ConnectionSecurity.Tls:
						builder.Append("TLS");
						break;
					case ConnectionSecurity.OptionalStartTls:
						builder.Append("optional STARTTLS");
						break;
					case ConnectionSecurity.MandatoryStartTls:
						builder.Append("mandatory STARTTLS");
						break;
				}
			}

			// A null TlsCertificate makes this comparison false, so the identity clause is added
			// only when a certificate with a thumbprint is present; Append then writes the
			// certificate's ToString text.
			if (TlsCertificate?.Thumbprint.IsNotNullOrEmpty() == true)
			{
				builder.Append(", client identity ");
				builder.Append(TlsCertificate);
			}

			return builder.ToString();
		}
	}
}
