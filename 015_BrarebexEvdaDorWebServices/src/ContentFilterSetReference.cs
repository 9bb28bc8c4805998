using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Refers to the content filter set that applies to a user, group or partner. In the
    /// configuration file it is stored as the name of the set; an empty value stands for the
    /// built-in set.
    /// </summary>
    [Serializable]
    public sealed class ContentFilterSetReference : IEquatable<ContentFilterSetReference>
    {
        public ContentFilterSetType Type { get; set; }

        /// <summary>
        /// Gets or sets the name of the set; ignored when <see cref="Type"/> is <see cref="ContentFilterSetType.BuildIn"/>.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Converts the stored form: null, an empty or blank string gives the built-in set, any other
        /// value the set of that name.
        /// </summary>
        public static explicit operator ContentFilterSetReference(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return new ContentFilterSetReference { Type = ContentFilterSetType.BuildIn };
            }

            return new ContentFilterSetReference { Type = ContentFilterSetType.Custom, Name = value.Trim() };
        }

        /// <summary>
        /// The stored form, see <see cref="ToString"/>; <c>null</c> stays <c>null</c>.
        /// </summary>
        public static implicit operator string(ContentFilterSetReference reference)
        {
            return reference?.ToString();
        }

        /// <summary>
        /// Returns the stored form: an empty string for the built-in set, else the name.
        /// </summary>
        public override string ToString()
        {
            return Type == ContentFilterSetType.BuildIn ? string.Empty : Name ?? string.Empty;
        }

        public bool Equals(ContentFilterSetReference other)
        {
            if (other is null)
            {
                return false;
            }

            return Type == other.Type && (Type == ContentFilterSetType.BuildIn || string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase));
        }

        public override bool Equals(object obj) => Equals(obj as ContentFilterSetReference);

        public override int GetHashCode()
        {
            return Type == ContentFilterSetType.BuildIn ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Name ?? string.Empty);
        }
    }
}
