using System;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Object representing a <see cref="MimePart" />-parent/child relationship.
    /// </summary>
    public class ParentChildMimePart
    {
        /// <summary>
        /// Gets the parent <see cref="MimePart" />.
        /// </summary>
        public MimePart Parent { get; }

        /// <summary>
        /// Gets the child <see cref="MimePart" />.
        /// </summary>
        public MimePart Child { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParentChildMimePart" /> class.
        /// </summary>
        /// <param name="child">The child.</param>
        /// <param name="parent">The parent.</param>
        /// <exception cref="System.ArgumentNullException">
        /// child<br />
        /// or<br />
        /// parent
        /// </exception>
        public ParentChildMimePart([NotNull] MimePart child, [NotNull] MimePart parent)
        {
            // Child is checked first, so if both are null the exception names child.
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child));
            }

            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            Child = child;
            Parent = parent;
        }

        /// <summary>
        /// Replaces the child with a new child in the given parent.
        /// </summary>
        public void ReplaceChild([NotNull] MimePart newChild, bool importHeaders = true)
        {
            if (newChild == null)
            {
                throw new ArgumentNullException(nameof(newChild));
            }

            // The Parent and Child fields are not updated, so this object still refers to the old
            // child afterwards.
            Parent.ReplaceContent(Child, newChild, importHeaders);
        }
    }
}
