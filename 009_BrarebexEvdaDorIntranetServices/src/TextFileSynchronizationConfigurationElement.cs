using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// A user import source that reads a text file, stored under the "textFile" element.
	/// </summary>
	[Serializable]
	public sealed class TextFileSynchronizationConfigurationElement : UserSynchronizationConfigurationElement
	{
		/// <summary>
		/// The name of the element.
		/// </summary>
		public const string ElementName = "textFile";

		/// <summary>
		/// Deserialization constructor required for the Serializable attribute.
		/// </summary>
		private TextFileSynchronizationConfigurationElement(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Parameterless constructor used when the configuration system creates the element.
		/// </summary>
		[UsedImplicitly]
		public TextFileSynchronizationConfigurationElement()
		{
		}

		/// <inheritdoc />
		public override string ConfigurationElementName => ElementName;
	}
}
