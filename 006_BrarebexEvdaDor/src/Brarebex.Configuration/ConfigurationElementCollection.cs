using System;
using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.Configuration
{
    /// <summary>
    /// A configuration element collection of elements of one type, keyed by a value of the element.
    /// </summary>
    /// <typeparam name="TElement">The type of the elements.</typeparam>
    /// <typeparam name="TKey">The type of the key that <see cref="GetElementKey(TElement)"/> returns.</typeparam>
    public abstract class ConfigurationElementCollection<TElement, TKey> : ConfigurationElementCollection, IEnumerable<TElement>
        where TElement : ConfigurationElement
    {
        /// <summary>
        /// Initializes a new, empty instance of the <see cref="ConfigurationElementCollection{TElement, TKey}"/> class.
        /// </summary>
        protected ConfigurationElementCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationElementCollection{TElement, TKey}"/> class holding the given elements.
        /// </summary>
        /// <param name="items">The elements, added in their order.</param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is <c>null</c>.</exception>
        protected ConfigurationElementCollection([NotNull] IEnumerable<TElement> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            AddRange(items);
        }

        /// <summary>
        /// Adds an element. An element with the key of an existing one replaces it.
        /// </summary>
        /// <param name="element">The element to add.</param>
        public void Add([NotNull] TElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            BaseAdd(element);
        }

        /// <summary>
        /// Adds the given elements in their order.
        /// </summary>
        /// <param name="elements">The elements to add.</param>
        public void AddRange([NotNull] IEnumerable<TElement> elements)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            foreach (TElement element in elements)
            {
                Add(element);
            }
        }

        /// <summary>
        /// Removes all elements.
        /// </summary>
        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// Gets the element with the given key.
        /// </summary>
        /// <param name="key">The key of the element.</param>
        /// <param name="result">The element, or <c>null</c> if there is none.</param>
        /// <returns><c>true</c> if an element with the key exists; otherwise, <c>false</c>.</returns>
        public virtual bool TryGet(TKey key, out TElement result)
        {
            result = key == null ? null : (TElement)BaseGet(key);

            return result != null;
        }

        /// <summary>
        /// Returns an enumerator over the elements in their order.
        /// </summary>
        public new IEnumerator<TElement> GetEnumerator()
        {
            System.Collections.IEnumerator enumerator = base.GetEnumerator();
            while (enumerator.MoveNext())
            {
                yield return (TElement)enumerator.Current;
            }
        }

        IEnumerator<TElement> IEnumerable<TElement>.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Gets the key of the given element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The key of the element.</returns>
        protected abstract object GetElementKey([NotNull] TElement element);

        /// <inheritdoc />
        protected sealed override object GetElementKey(ConfigurationElement element)
        {
            return GetElementKey((TElement)element);
        }

        /// <summary>
        /// Creates an element of type <typeparamref name="TElement"/> through its parameterless constructor.
        /// </summary>
        protected override ConfigurationElement CreateNewElement()
        {
            return (ConfigurationElement)Activator.CreateInstance(typeof(TElement), true);
        }

        /// <inheritdoc />
        public override bool IsReadOnly()
        {
            return false;
        }
    }
}
