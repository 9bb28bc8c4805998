namespace Brarebex.EvdaDor.ProxySystem
{
    /// <summary>
    /// The characters that enclose a processing instruction in the subject of a mail.
    /// </summary>
    public enum ProcessingInstructionSeparationCharacterType
    {
        /// <summary>
        /// [instruction]
        /// </summary>
        SquareBrackets,

        /// <summary>
        /// {instruction}
        /// </summary>
        CurlyBrackets,

        /// <summary>
        /// (instruction)
        /// </summary>
        Parentheses
    }
}
