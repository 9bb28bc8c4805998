using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The domains owned by this installation, keyed by domain name.
	/// </summary>
	[ConfigurationCollection(typeof(OwnedDomainElement), AddItemName = "domain")]
	public sealed class OwnedDomainElementCollection : Brarebex.Configuration.ConfigurationElementCollection<OwnedDomainElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] OwnedDomainElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name?.ToUpperInvariant();
		}

		/// <summary>
		/// Gets the owned domain of the given name; domain names are compared without regard to case.
		/// </summary>
		/// <param name="key">The domain name.</param>
		/// <param name="result">The owned domain, or <c>null</c> if there is none.</param>
		/// <returns><c>true</c> if the domain is owned; otherwise, <c>false</c>.</returns>
		public override bool TryGet(string key, out OwnedDomainElement result)
		{
			return base.TryGet(key?.ToUpperInvariant(), out result);
		}
	}
}
