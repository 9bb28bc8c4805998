/*
 * Base class that gives derived form models a settable PasswordStrength value.
 */
using Brarebex.EvdaDor.WebPortal;

namespace Portal.Models
{
    public class ModelWithPasswordStrength
    {
        public PdfMailPasswordStrength PasswordStrength { get; set; }
    }
}
