namespace Microsoft.CodeAnalysis
{
    using System;

    /// <summary>
    /// Indicates code is embedded in the compilation and not expected to be found in the consuming project.
    /// This type should only be used in projects which must ensure older version of C# are able to operate against the code in question.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedAttribute"/> class.
        /// </summary>
        public EmbeddedAttribute()
        {
        }
    }
}
