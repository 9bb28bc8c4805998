namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The strength a password for a PDF mail must have.
    /// </summary>
    public enum PdfMailPasswordStrength
    {
        Low,

        Medium,

        High
    }
}
