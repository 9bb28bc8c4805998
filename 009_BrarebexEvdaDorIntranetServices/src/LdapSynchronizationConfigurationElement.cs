using System;
using System.Configuration;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// The base class of the user import sources that read an LDAP directory.
	/// </summary>
	/// <typeparam name="TConnection">The kind of connection to the directory.</typeparam>
	[Serializable]
	public abstract class LdapSynchronizationConfigurationElement<TConnection> : UserSynchronizationConfigurationElement
		where TConnection : LdapDirectoryConnectionConfigurationElement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LdapSynchronizationConfigurationElement{TConnection}"/> class.
		/// </summary>
		protected LdapSynchronizationConfigurationElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LdapSynchronizationConfigurationElement{TConnection}"/> class with the values of a serialized element.
		/// </summary>
		protected LdapSynchronizationConfigurationElement(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Gets the connection to the directory.
		/// </summary>
		[ConfigurationProperty("connection")]
		public TConnection Connection => (TConnection)this["connection"];

		/// <summary>
		/// Gets the groups whose members are imported, with their settings.
		/// </summary>
		[ConfigurationProperty("groups")]
		public GroupConfigurationElementCollection Groups => (GroupConfigurationElementCollection)this["groups"];

		/// <summary>
		/// Gets how De-Mail addresses are produced for the imported users.
		/// </summary>
		[ConfigurationProperty("deMailAddressRewriting")]
		public DeMailAddressRewritingConfigurationElement DeMailAddressRewriting => (DeMailAddressRewritingConfigurationElement)this["deMailAddressRewriting"];
	}
}
