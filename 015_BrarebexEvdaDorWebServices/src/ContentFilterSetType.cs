namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Whether a <see cref="ContentFilterSetReference"/> refers to the built-in content filter set or to a set defined by name.
    /// </summary>
    public enum ContentFilterSetType
    {
        /// <summary>
        /// The built-in content filter set of the product.
        /// </summary>
        BuildIn,

        /// <summary>
        /// A content filter set defined in the configuration, named by <see cref="ContentFilterSetReference.Name"/>.
        /// </summary>
        Custom
    }
}
