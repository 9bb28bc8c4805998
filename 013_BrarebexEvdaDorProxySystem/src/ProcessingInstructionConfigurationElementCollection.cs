/*
 * Configuration collection of processing instructions that gives the base collection each
 * element's Name as its key, so elements are found and matched by that name.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The processing instructions, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(ProcessingInstructionConfigurationElement))]
	public sealed class ProcessingInstructionConfigurationElementCollection : ConfigurationElementCollection<ProcessingInstructionConfigurationElement, string>
	{
		protected override object GetElementKey([NotNull] ProcessingInstructionConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// The key comes from the required name attribute of the element.
			return element.Name;
		}
	}
}
