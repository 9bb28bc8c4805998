/*
 * SMTP authentication settings, which can be built from a NetworkCredential through an implicit
 * conversion and are described for display by ToString.
 */
using System;
using System.Net;

namespace Brarebex.EvdaDor.WebServices.Proxy
{
	[Serializable]
	public sealed class NetworkAuthenticationConfiguration
	{
		public string Username { get; set; }

		public string Password { get; set; }
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Turns a credential into settings, so a NetworkCredential can be assigned wherever this
		/// type is expected.
		/// </summary>
		public static implicit operator NetworkAuthenticationConfiguration(NetworkCredential credential)
		{
			// A null credential yields disabled authentication with no user name or password, not
			// a null reference.
			if (credential == null)
			{
				return new NetworkAuthenticationConfiguration
				{
					IsEnabled = false
				};
			}

			return new NetworkAuthenticationConfiguration()
			{
				IsEnabled = true,
				Username = credential.UserName,
				Password = credential.Password,
			};
		}

		public override string ToString()
		{
			// Once disabled, the stored user name is ignored; otherwise ToString gives, for
			// example, "User alice".
			if (IsEnabled == false)
			{
				return "No authentication";
			}

			return "User " + Username;
		}
	}
}
