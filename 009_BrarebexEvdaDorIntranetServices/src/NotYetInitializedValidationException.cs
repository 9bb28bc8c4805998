namespace Brarebex.EvdaDor.IntranetServices
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// An exception that is thrown if a required configuration element has not yet been set (fresh installation).
    /// </summary>
    public class NotYetInitializedValidationException : ValidationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NotYetInitializedValidationException"/> class.
        /// </summary>
        public NotYetInitializedValidationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotYetInitializedValidationException"/> class.
        /// </summary>
        /// <param name="message">The message to include.</param>
        public NotYetInitializedValidationException(string message)
            : base(message)
        {
        }
    }
}
