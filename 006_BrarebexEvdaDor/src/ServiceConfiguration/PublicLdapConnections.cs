/*
 * A list of public LDAP directory connection elements that also carries one flag,
 * UseOpenKeysLookup, set once at construction.
 */
using System.Collections.Generic;
using InfiniTec.Collection.Generic;
using Brarebex.EvdaDor.Security.PublicKeyLookup;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ServiceConfiguration
{
	public class PublicLdapConnections : List<PublicLdapDirectoryConnectionConfigurationElement>
	{
		public bool UseOpenKeysLookup { get; }

		/// <summary>
		/// The base List constructor copies the given elements and throws ArgumentNullException for
		/// a null collection.
		/// </summary>
		public PublicLdapConnections(bool useOpenKeysLookup, [NotNull] IEnumerable<PublicLdapDirectoryConnectionConfigurationElement> collection) : base(collection)
		{
			UseOpenKeysLookup = useOpenKeysLookup;
		}
	}
}
