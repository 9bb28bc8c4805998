using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A collection of configuration elements of different kinds that share the base class
	/// <typeparamref name="TElement"/>. Each kind is written as an element of its own tag name,
	/// registered with <see cref="RegisterType{T}"/> for all collections of that base class; an element of the collection writes itself
	/// under that tag name.
	/// </summary>
	/// <typeparam name="TElement">The base class of the elements.</typeparam>
	/// <typeparam name="TKey">The type of the key of the elements.</typeparam>
	public abstract class DynamicConfigurationElementCollection<TElement, TKey> : Brarebex.Configuration.ConfigurationElementCollection<TElement, TKey>
		where TElement : ConfigurationElement
	{
		/// <summary>
		/// The kinds of the elements being copied while the collection is reset or unmerged, in
		/// their order. The configuration system creates the copies without a tag name.
		/// </summary>
		[ThreadStatic]
		private static Queue<Type> _PendingElementTypes;

		/// <summary>
		/// Runs the static constructor of <typeparamref name="TElement"/> before the collection
		/// reads an element, so a base class that has its kinds registered there makes them
		/// known to every collection of it, also to one that registers none itself.
		/// </summary>
		static DynamicConfigurationElementCollection()
		{
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TElement).TypeHandle);
		}

		/// <summary>
		/// Initializes a new, empty instance of the <see cref="DynamicConfigurationElementCollection{TElement, TKey}"/> class.
		/// </summary>
		protected DynamicConfigurationElementCollection()
		{
		}

		/// <inheritdoc />
		public override ConfigurationElementCollectionType CollectionType => ConfigurationElementCollectionType.BasicMap;

		/// <summary>
		/// Gets the tag name of the first registered kind. The elements write themselves under the
		/// tag name of their own kind.
		/// </summary>
		protected override string ElementName
		{
			get { return DynamicConfigurationElementTypes.GetFirstElementName(typeof(TElement)) ?? "element"; }
		}

		/// <summary>
		/// Registers a kind of element under the tag name it is written with.
		/// </summary>
		/// <typeparam name="T">The class of the kind.</typeparam>
		/// <param name="elementName">The tag name, for example "activeDirectory".</param>
		protected static void RegisterType<T>([NotNull] string elementName)
			where T : TElement, new()
		{
			if (string.IsNullOrEmpty(elementName))
			{
				throw new ArgumentNullException(nameof(elementName));
			}

			DynamicConfigurationElementTypes.Register(typeof(TElement), elementName, typeof(T));
		}

		/// <summary>
		/// Gets the tag name the given kind of element is registered with.
		/// </summary>
		/// <param name="elementType">The class of the element.</param>
		/// <returns>The tag name, or <c>null</c> if the kind is not registered.</returns>
		[CanBeNull]
		public static string GetElementName([NotNull] Type elementType)
		{
			if (elementType == null)
			{
				throw new ArgumentNullException(nameof(elementType));
			}

			return DynamicConfigurationElementTypes.GetElementName(typeof(TElement), elementType);
		}

		/// <inheritdoc />
		protected override bool IsElementName(string elementName)
		{
			return DynamicConfigurationElementTypes.TryGetType(typeof(TElement), elementName, out _);
		}

		/// <inheritdoc />
		protected override ConfigurationElement CreateNewElement(string elementName)
		{
			if (_PendingElementTypes != null && _PendingElementTypes.Count > 0)
			{
				return (ConfigurationElement)Activator.CreateInstance(_PendingElementTypes.Dequeue(), true);
			}

			if (!DynamicConfigurationElementTypes.TryGetType(typeof(TElement), elementName, out Type elementType))
			{
				throw new ConfigurationErrorsException(string.Format(CultureInfo.InvariantCulture, "The element <{0}> is not known.", elementName));
			}

			return (ConfigurationElement)Activator.CreateInstance(elementType, true);
		}

		/// <summary>
		/// Creates a copy of the element being reset or unmerged. Without one it creates an
		/// element of the kind registered under <see cref="ElementName"/>: Mono asks for one
		/// without a tag name when it reads an element of that tag name.
		/// </summary>
		protected override ConfigurationElement CreateNewElement()
		{
			if (_PendingElementTypes != null && _PendingElementTypes.Count > 0)
			{
				return (ConfigurationElement)Activator.CreateInstance(_PendingElementTypes.Dequeue(), true);
			}

			if (DynamicConfigurationElementTypes.TryGetType(typeof(TElement), ElementName, out Type elementType))
			{
				return (ConfigurationElement)Activator.CreateInstance(elementType, true);
			}

			throw new InvalidOperationException("The kind of an element follows from its element name.");
		}

		/// <inheritdoc />
		protected override void Reset(ConfigurationElement parentElement)
		{
			CopyElementsOf(parentElement, () => base.Reset(parentElement));
		}

		/// <inheritdoc />
		protected override void Unmerge(ConfigurationElement sourceElement, ConfigurationElement parentElement, ConfigurationSaveMode saveMode)
		{
			CopyElementsOf(sourceElement, () => base.Unmerge(sourceElement, parentElement, saveMode));
		}

		private static void CopyElementsOf(ConfigurationElement source, Action copy)
		{
			Queue<Type> previous = _PendingElementTypes;
			_PendingElementTypes = source is DynamicConfigurationElementCollection<TElement, TKey> collection
				                       ? new Queue<Type>(collection.Select(element => element.GetType()))
				                       : null;
			try
			{
				copy();
			}
			finally
			{
				_PendingElementTypes = previous;
			}
		}
	}
}
