using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The connections of the intranet role to the gateway and web roles, keyed by
	/// <see cref="RoleConnectionConfigurationElement.Key"/>. Each kind of role is written as an
	/// element of its own name.
	/// </summary>
	[ConfigurationCollection(typeof(RoleConnectionConfigurationElement))]
	[UsedImplicitly]
	public sealed class RoleConnectionElementCollection : DynamicConfigurationElementCollection<RoleConnectionConfigurationElement, string>
	{
		/// <summary>
		/// The names registered here are the element names written to the file.
		/// </summary>
		static RoleConnectionElementCollection()
		{
			RegisterType<ServiceRoleConnectionConfigurationElement>("gatewayRole");
			RegisterType<WebRoleConnectionConfigurationElement>("webRole");
		}

		/// <inheritdoc />
		protected override object GetElementKey([NotNull] RoleConnectionConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Key;
		}
	}
}
