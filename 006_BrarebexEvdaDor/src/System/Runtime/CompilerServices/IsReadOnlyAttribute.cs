namespace System.Runtime.CompilerServices
{
    using System;

    /// <summary>
    /// Indicates that a type or member does not modify the state visible outside of the member.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Stylecop", "CS0436", Justification = "This is just a workaround to use C#7 features on .NET 4.6.2")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Stylecop", "SA1200", Justification = "This is just a workaround to use C#7 features on .NET 4.6.2")]
    internal sealed class IsReadOnlyAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsReadOnlyAttribute"/> class.
        /// </summary>
        public IsReadOnlyAttribute()
        {
        }
    }
}
