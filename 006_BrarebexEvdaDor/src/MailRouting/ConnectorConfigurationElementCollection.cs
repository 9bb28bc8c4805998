using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A collection of connectors of different kinds. Each kind is written as its own element: the
	/// element name is the name of the element class without the "ConfigurationElement" suffix and
	/// with a lower case first letter, so a SmtpReceiveConnectorConfigurationElement is read from
	/// &lt;smtpReceiveConnector ... /&gt;. Every concrete class derived from
	/// <typeparamref name="TElement"/> in the same assembly is such a kind.
	/// </summary>
	/// <typeparam name="TElement">The base class of the connector elements.</typeparam>
	public abstract class ConnectorConfigurationElementCollection<TElement> : ConfigurationElementCollection
		where TElement : ConfigurationElement
	{
		private const string ElementClassSuffix = "ConfigurationElement";

		private static readonly Lazy<IReadOnlyDictionary<string, Type>> _ElementTypes =
			new Lazy<IReadOnlyDictionary<string, Type>>(FindElementTypes);

		public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

		protected override bool IsElementName(string elementName)
		{
			return elementName != null && _ElementTypes.Value.ContainsKey(elementName);
		}

		protected override ConfigurationElement CreateNewElement(string elementName)
		{
			Type elementType;
			if (elementName == null || !_ElementTypes.Value.TryGetValue(elementName, out elementType))
			{
				throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, "The connector element <{0}> is not known.", elementName));
			}

			return (ConfigurationElement)Activator.CreateInstance(elementType);
		}

		/// <summary>
		/// A connector element can only be created for its element name, which names its kind.
		/// </summary>
		protected override ConfigurationElement CreateNewElement()
		{
			throw new InvalidOperationException("The kind of a connector element follows from its element name.");
		}

		/// <summary>
		/// Returns the element name a connector element class is written as, for example
		/// "smtpReceiveConnector" for SmtpReceiveConnectorConfigurationElement.
		/// </summary>
		[NotNull]
		protected static string GetElementName([NotNull] Type elementType)
		{
			if (elementType == null)
			{
				throw new ArgumentNullException(nameof(elementType));
			}

			string name = elementType.Name;
			if (name.EndsWith(ElementClassSuffix, StringComparison.Ordinal) && name.Length > ElementClassSuffix.Length)
			{
				name = name.Substring(0, name.Length - ElementClassSuffix.Length);
			}

			return char.ToLowerInvariant(name[0]) + name.Substring(1);
		}

		private static IReadOnlyDictionary<string, Type> FindElementTypes()
		{
			return typeof(TElement).Assembly.GetTypes()
				.Where(type => typeof(TElement).IsAssignableFrom(type)
					&& !type.IsAbstract
					&& !type.IsGenericTypeDefinition
					&& type.GetConstructor(Type.EmptyTypes) != null)
				.ToDictionary(GetElementName, type => type, StringComparer.Ordinal);
		}
	}
}
