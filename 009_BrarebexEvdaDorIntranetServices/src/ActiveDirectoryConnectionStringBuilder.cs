using System;
using System.ComponentModel;
using System.Data.Common;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents the content of a Active Directory connection string.
	/// </summary>
	public class ActiveDirectoryConnectionStringBuilder : DbConnectionStringBuilder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ActiveDirectoryConnectionStringBuilder"/> class
		/// </summary>
		public ActiveDirectoryConnectionStringBuilder()
		{
			// The UseIntegratedSecurity setter clears UserName and Password, so a new builder
			// starts with integrated security and no credentials.
			UseIntegratedSecurity = true;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActiveDirectoryConnectionStringBuilder"/> class with the content of the connection string.
		/// </summary>
		/// <param name="connectionString">The content from which the new object should be instantiated.</param>
		public ActiveDirectoryConnectionStringBuilder(string connectionString)
		{
			// Parsing goes through the indexer below, which routes each known keyword to its typed
			// property and rejects unknown keywords with NotSupportedException.
			ConnectionString = connectionString;

			// An empty or null string sets no keywords, so the defaults are applied here
			// explicitly.
			if (string.IsNullOrEmpty(connectionString))
			{
				UseIntegratedSecurity = true;
				Protocol = ActiveDirectoryConnectionProtocol.Ldap;
			}
		}

		/// <summary>
		/// Represents the known keyword names of this connection string.
		/// </summary>
		private static class Keywords
		{
			/// <summary>
			/// The Server keyword.
			/// </summary>
			public const string Server = "Server";

			/// <summary>
			/// The IntegratedSecurity keyword.
			/// </summary>
			public const string UseIntegratedSecurity = "Integrated Security";

			/// <summary>
			/// The Username keyword.
			/// </summary>
			public const string Username = "Username";

			/// <summary>
			/// The Password keyword.
			/// </summary>
			public const string Password = "Password";

			/// <summary>
			/// The Protocol keyword.
			/// </summary>
			public const string Protocol = "Protocol";
		}

		private string _Server;
		/// <summary>
		/// Gets of sets the host name or IP address.
		/// </summary>
		public string Server
		{
			get { return _Server; }
			set
			{
				// The keyword is written only when the value changes, which keeps the indexer and
				// this property from calling each other without end.
				if (Server != value)
				{
					base[Keywords.Server] = value;
					_Server = value;
				}
			}
		}

		private bool _UseIntegratedSecurity;
		/// <summary>
		/// Gets or sets whether to use windows authentication.
		/// </summary>
		public bool UseIntegratedSecurity
		{
			get { return _UseIntegratedSecurity; }
			set
			{
				if (_UseIntegratedSecurity != value)
				{
					// The flag is stored as text, for example "True", because connection strings
					// hold string values.
					base[Keywords.UseIntegratedSecurity] = value.ToString();
					_UseIntegratedSecurity = value;

					// Switching to integrated security wipes the credentials; switching it off
					// leaves them as they are.
					if (_UseIntegratedSecurity)
					{
						UserName = string.Empty;
						Password = string.Empty;
					}
				}
			}
		}

		private string _UserName;
		/// <summary>
		/// Gets or sets the username used to authenticate against the LDAP host if integrated authentication is disabled.
		/// </summary>
		public string UserName
		{
			get { return _UserName; }
			set
			{
				if (UserName != value)
				{
					base[Keywords.Username] = value;
					_UserName = value;

					// A non-empty user name turns integrated security off, and an empty or null
					// one turns it on, which clears the password as well.
					UseIntegratedSecurity = string.IsNullOrEmpty(UserName);
				}
			}
		}

		private string _Password;
		/// <summary>
		/// Gets or sets the password used to authenticate againt the LDAP host if integrated authentication is disabled.
		/// </summary>
		public string Password
		{
			get { return _Password; }
			set
			{
				if (_Password != value)
				{
					base[Keywords.Password] = value;
					_Password = value;
				}
			}
		}

		/// <summary>
		/// Ldap is the starting value here, while the configuration element defaults to
		/// GlobalCatalog.
		/// </summary>
		private ActiveDirectoryConnectionProtocol _Protocol = ActiveDirectoryConnectionProtocol.Ldap;
		/// <summary>
		/// Gets or sets the Active Directory protocol.
		/// </summary>
		/// <value>Either Ldap or GlobalCatalog.</value>
		public ActiveDirectoryConnectionProtocol Protocol
		{
			get { return _Protocol; }
			set
			{
				if (_Protocol != value)
				{
					_Protocol = value;
					base[Keywords.Protocol] = value.ToString();
				}
			}
		}

		/// <summary>
		/// Values already of type T are returned unchanged; otherwise the TypeDescriptor converter
		/// is used, so the string "true" becomes a bool and "GlobalCatalog" becomes the enum.
		/// </summary>
		private static T ConvertTo<T>(object value)
		{
			if (value is T typedValue)
			{
				return typedValue;
			}

			var converter = TypeDescriptor.GetConverter(typeof(T));
			// A null value skips this check and goes straight to ConvertFrom.
			if ((value != null) && !converter.CanConvertFrom(value.GetType()))
			{
				throw new NotSupportedException($"Cannot convert value {value} to target type {typeof(T).FullName}");
			}

			return (T)converter.ConvertFrom(value);
		}

		/// <summary>Gets or sets the value associated with the specified key.</summary>
		/// <returns>The value associated with the specified key. If the specified key is not found, a get operation throws a <see cref="T:System.Collections.Generic.KeyNotFoundException"></see>, and a set operation creates a new element using the specified key.</returns>
		/// <param name="keyword">The key of the value to get or set.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///   <paramref name="keyword">keyword</paramref> is null or empty.</exception>
		/// <exception cref="T:System.Collections.Generic.KeyNotFoundException">A property is retrieved and <paramref name="keyword">keyword</paramref> does not exist in the collection.</exception>
		/// <exception cref="T:System.NotSupportedException">The property is set, and the connection string is read-only.</exception>
		public override object this[string keyword]
		{
			get
			{
				// TryGetValue answers the five known keywords from the backing fields, even when
				// they are unset, so the base lookup only runs for other keys.
				if (TryGetValue(keyword, out var value))
				{
					return value;
				}

				return base[keyword];
			}

			set
			{
				if (string.IsNullOrEmpty(keyword))
				{
					throw new ArgumentNullException("keyword");
				}
				// A null value removes the stored entry first; the matching property setter then
				// runs with the converted null.
				if (value == null && ContainsKey(keyword))
				{
					Remove(keyword);
				}

				if (keyword.Equals(Keywords.Password, StringComparison.OrdinalIgnoreCase))
				{
					Password = ConvertTo<string>(value);
					return;
				}
				if (keyword.Equals(Keywords.Username, StringComparison.OrdinalIgnoreCase))
				{
					UserName = ConvertTo<string>(value);
					return;
				}
				if (keyword.Equals(Keywords.Server, StringComparison.OrdinalIgnoreCase))
				{
					Server = ConvertTo<string>(value);
					return;
				}
				// The spaced form and "UseIntegratedSecurity" are both accepted, so either
				// spelling parses.
				if (keyword.Equals(Keywords.UseIntegratedSecurity, StringComparison.OrdinalIgnoreCase) || keyword.Equals("UseIntegratedSecurity", StringComparison.OrdinalIgnoreCase))
				{
					UseIntegratedSecurity = ConvertTo<bool>(value);
					return;
				}
				if (keyword.Equals(Keywords.Protocol, StringComparison.OrdinalIgnoreCase))
				{
					Protocol = ConvertTo<ActiveDirectoryConnectionProtocol>(value);
					return;
				}

				// Only the five keywords above can be set; any other key throws
				// NotSupportedException.
				throw new NotSupportedException("The keyword " + keyword + " is not supported.");
			}
		}


		/// <summary>Retrieves a value corresponding to the supplied key from this <see cref="T:System.Data.Common.DbConnectionStringBuilder"></see>.</summary>
		/// <returns>true if <paramref name="keyword">keyword</paramref> was found within the connection string, false otherwise.</returns>
		/// <param name="keyword">The key to locate within the connection string.</param>
		/// <param name="value">The value retrieved, if found; otherwise, null.</param>
		/// <exception cref="T:System.ArgumentNullException">
		///   <paramref name="keyword">keyword</paramref> is null.</exception>
		public override bool TryGetValue(string keyword, out object value)
		{
			if (string.IsNullOrEmpty(keyword))
			{
				throw new ArgumentNullException("keyword");
			}

			if (keyword.Equals(Keywords.Password, StringComparison.OrdinalIgnoreCase))
			{
				value = Password;
				return true;
			}
			if (keyword.Equals(Keywords.Username, StringComparison.OrdinalIgnoreCase))
			{
				value = UserName;
				return true;
			}
			if (keyword.Equals(Keywords.Server, StringComparison.OrdinalIgnoreCase))
			{
				value = Server;
				return true;
			}
			if (keyword.Equals(Keywords.UseIntegratedSecurity, StringComparison.OrdinalIgnoreCase) || keyword.Equals("UseIntegratedSecurity", StringComparison.OrdinalIgnoreCase))
			{
				value = UseIntegratedSecurity;
				return true;
			}
			if (keyword.Equals(Keywords.Protocol, StringComparison.OrdinalIgnoreCase))
			{
				value = Protocol;
				return true;
			}

			return base.TryGetValue(keyword, out value);
		}
	}
}
