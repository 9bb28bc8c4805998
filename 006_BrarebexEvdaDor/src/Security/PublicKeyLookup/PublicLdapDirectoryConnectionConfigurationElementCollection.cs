using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security.PublicKeyLookup
{
	/// <summary>
	/// The public LDAP directories in which the keys of partners are looked up, keyed by id.
	/// </summary>
	[ConfigurationCollection(typeof(PublicLdapDirectoryConnectionConfigurationElement), AddItemName = "connection")]
	public sealed class PublicLdapDirectoryConnectionConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<PublicLdapDirectoryConnectionConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] PublicLdapDirectoryConnectionConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Id;
		}
	}
}
