namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// How a piece of an issue's content is shown.
    /// </summary>
    public enum VisualType
    {
        /// <summary>
        /// Plain text.
        /// </summary>
        Text,

        /// <summary>
        /// Emphasized text, such as the name of a setting or an object.
        /// </summary>
        Strong,

        /// <summary>
        /// Starts a new line; the text is empty.
        /// </summary>
        LineBreak
    }
}
