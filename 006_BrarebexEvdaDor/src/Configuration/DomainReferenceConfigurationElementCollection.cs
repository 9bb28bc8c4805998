/*
 * Holds domain reference elements under a "domain" tag, keyed by the domain name in upper case so
 * that lookups ignore case. The stored keys and the keys passed to TryGet are both uppercased with
 * the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// Domain references keyed by domain name; names are compared without regard to case.
	/// </summary>
	[ConfigurationCollection(typeof(DomainReferenceConfigurationElement), AddItemName = "domain")]
	public sealed class DomainReferenceConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<DomainReferenceConfigurationElement, string>
	{
		public DomainReferenceConfigurationElementCollection()
		{
		}

		/// <summary>
		/// Fills the collection from the given elements through the base constructor.
		/// </summary>
		public DomainReferenceConfigurationElementCollection([NotNull] IEnumerable<DomainReferenceConfigurationElement> items)
			: base(items)
		{
		}

		/// <inheritdoc />
		protected override object GetElementKey([NotNull] DomainReferenceConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// Example: "Example.org" and "EXAMPLE.ORG" both get the key "EXAMPLE.ORG", and a null
			// name gives a null key.
			return element.Name?.ToUpperInvariant();
		}

		/// <inheritdoc />
		public override bool TryGet(string key, out DomainReferenceConfigurationElement result)
		{
			// Uppercasing here matches the stored keys, so TryGet("example.org") finds an element
			// named "Example.org"; a null key stays null.
			return base.TryGet(key?.ToUpperInvariant(), out result);
		}
	}
}
