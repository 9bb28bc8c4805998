using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The DKIM keys, keyed by signing domain and name (see <see cref="DkimKeyConfigurationElement.GetKey"/>).
	/// </summary>
	[ConfigurationCollection(typeof(DkimKeyConfigurationElement), AddItemName = "dkimKey")]
	public sealed class DkimKeyConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<DkimKeyConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] DkimKeyConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return DkimKeyConfigurationElement.GetKey(element.Domain, element.Name);
		}
	}
}
