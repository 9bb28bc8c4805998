using System;
using System.ComponentModel;

namespace Brarebex.Configuration
{
    /// <summary>
    /// Converts a configuration attribute to a nullable value and back: an empty attribute stands
    /// for <c>null</c>, any other text is converted by the type converter of <typeparamref name="T"/>.
    /// </summary>
    /// <remarks>
    /// The configuration system creates a converter through its parameterless constructor, which
    /// <see cref="NullableConverter"/> lacks.
    /// </remarks>
    /// <typeparam name="T">The underlying value type, for example <see cref="TimeSpan"/>.</typeparam>
    public class NullableTypeConverter<T> : NullableConverter
        where T : struct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NullableTypeConverter{T}"/> class.
        /// </summary>
        public NullableTypeConverter() : base(typeof(T?))
        {
        }
    }
}
