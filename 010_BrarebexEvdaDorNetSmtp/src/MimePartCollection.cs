using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Represents a collection of <see cref="MimePart"/> which can be deserialized without reading all data.
    /// </summary>
    public class MimePartCollection : IList<MimePart>
    {
        /// <summary>
        /// The constructor copies the given sequence into its own list, so changes made by the
        /// caller after construction are not seen.
        /// </summary>
        private readonly IList<MimePart> _Source;

        /// <summary>
        /// Gets a value indicating whether the collection has change.
        /// </summary>
        public bool HasChanges { get; private set; }

        /// <summary>
        /// Initializes a new instance of the  <see cref="MimePartCollection" /> class.
        /// </summary>
        public MimePartCollection()
        {
            _Source = new List<MimePart>();
        }

        /// <summary>
        /// Initializes a new instance of the  <see cref="MimePartCollection" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public MimePartCollection(IEnumerable<MimePart> source)
        {
            // A null source gives an empty collection. HasChanges starts false either way.
            _Source = source?.ToList() ?? new List<MimePart>();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<MimePart> GetEnumerator()
        {
            return _Source.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        public void Add(MimePart item)
        {
            // Every change sets HasChanges, and nothing in this class resets it. A later revert
            // still counts as a change.
            _Source.Add(item);
            HasChanges = true;
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        public void Clear()
        {
            _Source.Clear();
            HasChanges = true;
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific
        /// value.
        /// </summary>
        public bool Contains(MimePart item)
        {
            return _Source.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="T:System.Collections.Generic.ICollection`1" /> to an
        /// <see cref="T:System.Array" />,
        /// starting at a particular <see cref="T:System.Array" /> index.
        /// </summary>
        public void CopyTo(MimePart[] array, int arrayIndex)
        {
            // Read-only members leave HasChanges as it is.
            _Source.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the
        /// <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        public bool Remove(MimePart item)
        {
            var result = _Source.Remove(item);

            // A Remove that finds nothing does not mark the collection as changed.
            if (result)
            {
                HasChanges = true;
            }

            return result;
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        public int Count => _Source.Count;

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </summary>
        public bool IsReadOnly => _Source.IsReadOnly;

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1" />.
        /// </summary>
        public int IndexOf(MimePart item)
        {
            return _Source.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1" /> at the specified index.
        /// </summary>
        public void Insert(int index, MimePart item)
        {
            _Source.Insert(index, item);
            HasChanges = true;
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1" /> item at the specified index.
        /// </summary>
        public void RemoveAt(int index)
        {
            _Source.RemoveAt(index);
            HasChanges = true;
        }

        /// <summary>
        /// Gets or sets the <see cref="MimePart"/> at the specified index.
        /// </summary>
        public MimePart this[int index]
        {
            get => _Source[index];
            set
            {
                // Setting an index counts as a change even if the same part is assigned again.
                _Source[index] = value;
                HasChanges = true;
            }
        }

        /// <summary>
        /// Gets a deep clone of this <see cref="MimePartCollection" />.
        /// </summary>
        /// <returns>A deep clone of this instance.</returns>
        [Pure]
        public MimePartCollection DeepClone()
        {
            // Each part is deep-cloned, and the change flag is carried over so the clone reports
            // the same state.
            return new MimePartCollection(this.Select(child => child.DeepClone())) { HasChanges = HasChanges };
        }
    }
}
