using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes an element of an <see cref="Issue"/>.
    /// </summary>
    [Serializable]
    public class Visual
    {
        /// <summary>
        /// Gets or sets the type of the element.
        /// </summary>
        public VisualType Type { get; set; }

        /// <summary>
        /// Gets or sets the actual text.
        /// </summary>
        public string Text { get; set; }
    }
}
