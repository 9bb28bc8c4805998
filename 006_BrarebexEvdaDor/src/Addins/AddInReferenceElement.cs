using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Addins
{
	/// <summary>
	/// Names the type of an add-in to load.
	/// </summary>
	public sealed class AddInReferenceElement : ConfigurationElement
	{
		public AddInReferenceElement()
		{
		}

		public AddInReferenceElement([NotNull] Type addInType)
		{
			if (addInType == null)
			{
				throw new ArgumentNullException(nameof(addInType));
			}

			Name = addInType.FullName;
			AssemblyQualifiedTypeName = addInType.AssemblyQualifiedName;
		}

		/// <summary>
		/// Gets or sets the full name of the add-in type, which keys the element.
		/// </summary>
		[ConfigurationProperty("name", IsRequired = true, IsKey = true)]
		public string Name
		{
			get => (string)this["name"];
			set => this["name"] = value;
		}

		/// <summary>
		/// Gets or sets the assembly-qualified name the add-in type is loaded by.
		/// </summary>
		[ConfigurationProperty("type", IsRequired = true)]
		public string AssemblyQualifiedTypeName
		{
			get => (string)this["type"];
			set => this["type"] = value;
		}
	}
}
