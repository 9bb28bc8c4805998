/*
 * Holds one status per recipient, keyed by the status's Recipient so that entries can be looked up
 * by recipient. Clone fills a new collection with each entry's Clone() result and leaves this
 * collection untouched.
 */
using System;
using System.Collections.Generic;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Net.Smtp;

namespace Brarebex.EvdaDor.ProxySystem
{
    public sealed class RecipientStatusCollection : KeyedCollection<Recipient, RecipientStatus>
    {
        /// <inheritdoc />
        public RecipientStatusCollection() :
            base(item => item.Recipient)
        {
        }

        /// <inheritdoc />
        public RecipientStatusCollection([NotNull] IEnumerable<RecipientStatus> items) :
            base(item => item.Recipient)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            AddRange(items);
        }

        [NotNull]
        public RecipientStatusCollection Clone()
        {
            // Uses the parameterless constructor so that the copy is keyed by Recipient like the
            // original.
            RecipientStatusCollection clone = new RecipientStatusCollection();
            foreach (RecipientStatus status in this)
            {
                clone.Add(status.Clone());
            }

            return clone;
        }
    }
}
