using JetBrains.Annotations;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Checks passwords against the configured <see cref="PdfMailPasswordStrength"/>.
    /// </summary>
    public static class PdfMailPasswordStrengthExtension
    {
        /// <summary>
        /// The shortest password the strength allows: Low 8, Medium 10, High 12 characters.
        /// </summary>
        public static int GetMinimumLength(this PdfMailPasswordStrength strength)
        {
            switch (strength)
            {
                case PdfMailPasswordStrength.Medium:
                    return 10;
                case PdfMailPasswordStrength.High:
                    return 12;
                default:
                    return 8;
            }
        }

        /// <summary>
        /// Whether the password is long enough for the strength; a null password never is.
        /// </summary>
        public static bool IsPassswordSufficient(this PdfMailPasswordStrength strength, [CanBeNull] string password)
        {
            return password != null && password.Length >= strength.GetMinimumLength();
        }
    }
}
