using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The processing instructions, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(ProcessingInstructionConfigurationElement))]
	public sealed class ProcessingInstructionConfigurationElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new ProcessingInstructionConfigurationElement();
		}

		protected override object GetElementKey([NotNull] ConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return ((ProcessingInstructionConfigurationElement)element).Name;
		}
	}
}
